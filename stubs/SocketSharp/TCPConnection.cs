// Stand-in for the SocketSharp library, written for this project (not the library itself).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SocketSharp.Exceptions;

namespace SocketSharp.Tcp
{
    /// <summary>
    /// One accepted TCP client. Messages are framed as a 4-byte big-endian length followed by the
    /// payload. Callers lock on instances of this class, so it never locks on itself.
    /// </summary>
    public class TCPConnection : IChannel
    {
        // Guards against a garbage length prefix (for example a stray HTTP request) making us
        // allocate gigabytes.
        private const int MaxPayloadLength = 64 * 1024 * 1024;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Action<TCPConnection> onEnded;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly string endPointText;

        private int closed;
        private int started;

        // The first reason the connection ended; later reasons are ignored.
        private ConnectionException endReason;

        internal TCPConnection(TcpClient client, Action<TCPConnection> onEnded)
        {
            this.client = client;
            this.onEnded = onEnded;
            client.NoDelay = true;
            stream = client.GetStream();

            var remote = (IPEndPoint)client.Client.RemoteEndPoint;
            IPAddress address = remote.Address;
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();

            Ip = address.ToString();
            endPointText = Ip + ":" + remote.Port;
        }

        public event Action<ReceiveContext> OnReceive;

        public event Action<ConnectionException> OnConnectionException;

        /// <summary>Remote address as text, for example "127.0.0.1".</summary>
        public string Ip { get; }

        /// <summary>
        /// Sends one framed message. Returns the bytes written to the socket (4 + data.Length), or
        /// 0 if the connection is closed or the write fails; a failed write closes the connection.
        /// </summary>
        public int Send(byte[] data)
        {
            byte[] frame = BuildFrame(data);

            sendLock.Wait();
            try
            {
                if (Volatile.Read(ref closed) != 0)
                    return 0;

                stream.Write(frame, 0, frame.Length);
                return frame.Length;
            }
            catch (Exception ex) when (IsSocketError(ex))
            {
                Fail("send failed: " + ex.Message, ex);
                return 0;
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>Asynchronous version of <see cref="Send"/>, with the same return values.</summary>
        public async Task<int> SendAsync(byte[] data)
        {
            byte[] frame = BuildFrame(data);

            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (Volatile.Read(ref closed) != 0)
                    return 0;

                await stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
                return frame.Length;
            }
            catch (Exception ex) when (IsSocketError(ex))
            {
                Fail("send failed: " + ex.Message, ex);
                return 0;
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Closes the socket. The read loop then ends and raises OnConnectionException on its own
        /// thread, so calling Close from inside an event handler is safe.
        /// </summary>
        public void Close()
        {
            SetEndReason(new ConnectionException(endPointText + ": connection closed locally"));
            CloseSocket();
        }

        /// <summary>
        /// Reads frames until the connection ends, then removes the connection from the server and
        /// raises OnConnectionException exactly once. Started by the server after OnInboundConnection.
        /// </summary>
        internal async Task RunAsync()
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
                return;

            try
            {
                byte[] header = new byte[4];
                while (true)
                {
                    int got = await ReadExactAsync(header, 4).ConfigureAwait(false);
                    if (got == 0)
                    {
                        SetEndReason(new ConnectionException(endPointText + ": connection closed by remote host"));
                        break;
                    }
                    if (got < 4)
                    {
                        SetEndReason(new ConnectionException(endPointText + ": connection closed in the middle of a message"));
                        break;
                    }

                    int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                    if (length < 0 || length > MaxPayloadLength)
                    {
                        SetEndReason(new ConnectionException(endPointText + ": invalid message length " + length));
                        break;
                    }

                    byte[] payload = new byte[length];
                    if (length > 0 && await ReadExactAsync(payload, length).ConfigureAwait(false) < length)
                    {
                        SetEndReason(new ConnectionException(endPointText + ": connection closed in the middle of a message"));
                        break;
                    }

                    RaiseReceive(payload);
                }
            }
            catch (Exception ex)
            {
                // If Close() was called, its reason is already set and this error is just the
                // aborted read.
                SetEndReason(new ConnectionException(endPointText + ": receive failed: " + ex.Message, ex));
            }

            CloseSocket();
            onEnded?.Invoke(this);

            try
            {
                OnConnectionException?.Invoke(Volatile.Read(ref endReason));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SocketSharp: OnConnectionException handler threw: " + ex);
            }
        }

        // Reads until count bytes arrived or the stream ended; returns how many were read.
        private async Task<int> ReadExactAsync(byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int n = await stream.ReadAsync(buffer, offset, count - offset).ConfigureAwait(false);
                if (n == 0)
                    break;
                offset += n;
            }
            return offset;
        }

        private void RaiseReceive(byte[] payload)
        {
            try
            {
                OnReceive?.Invoke(new ReceiveContext(payload));
            }
            catch (Exception ex)
            {
                // A faulty handler should not tear down the connection.
                Trace.WriteLine("SocketSharp: OnReceive handler threw: " + ex);
            }
        }

        private void Fail(string reason, Exception ex)
        {
            SetEndReason(new ConnectionException(endPointText + ": " + reason, ex));
            CloseSocket();
        }

        private void SetEndReason(ConnectionException reason)
        {
            Interlocked.CompareExchange(ref endReason, reason, null);
        }

        private void CloseSocket()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;

            try
            {
                // Shutdown wakes a pending read on every platform before the socket is released.
                client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // Already reset or closed by the peer.
            }

            client.Close();
        }

        private static byte[] BuildFrame(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            byte[] frame = new byte[4 + data.Length];
            frame[0] = (byte)(data.Length >> 24);
            frame[1] = (byte)(data.Length >> 16);
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, frame, 4, data.Length);
            return frame;
        }

        private static bool IsSocketError(Exception ex)
        {
            return ex is IOException || ex is SocketException || ex is ObjectDisposedException;
        }
    }
}
