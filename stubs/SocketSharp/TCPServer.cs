// Stand-in for the SocketSharp library, written for this project (not the library itself).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SocketSharp.Tcp
{
    /// <summary>
    /// Listens on all IPv4 addresses and turns each accepted client into a <see cref="TCPConnection"/>.
    /// </summary>
    public class TCPServer
    {
        private readonly object sync = new object();
        private readonly List<TCPConnection> connections = new List<TCPConnection>();
        private TcpListener listener;

        /// <summary>
        /// Raised for each new client before anything is read from it, so handlers can subscribe
        /// to the channel's events first. Runs on the accept thread.
        /// </summary>
        public event Action<IChannel> OnInboundConnection;

        /// <summary>
        /// A snapshot of the open connections, oldest first. Safe to enumerate while clients come
        /// and go.
        /// </summary>
        public IEnumerable<IChannel> Connections
        {
            get
            {
                lock (sync)
                {
                    return connections.ToArray();
                }
            }
        }

        /// <summary>Starts listening on the given port and accepts clients in the background.</summary>
        public void Start(ushort port)
        {
            var newListener = new TcpListener(IPAddress.Any, port);
            lock (sync)
            {
                if (listener != null)
                    throw new InvalidOperationException("The server is already started.");
                listener = newListener;
            }

            try
            {
                newListener.Start();
            }
            catch
            {
                lock (sync)
                {
                    listener = null;
                }
                throw;
            }

            // Task.Run keeps the loop off the caller's synchronization context (e.g. the WPF UI thread).
            Task.Run(() => AcceptLoopAsync(newListener));
        }

        private async Task AcceptLoopAsync(TcpListener activeListener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await activeListener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // For example a client that reset before the accept finished, or too many
                    // open handles; pause briefly so a persistent error does not spin.
                    Trace.WriteLine("SocketSharp: accept failed: " + ex.Message);
                    await Task.Delay(100).ConfigureAwait(false);
                    continue;
                }

                HandleClient(client);
            }
        }

        private void HandleClient(TcpClient client)
        {
            TCPConnection connection;
            try
            {
                connection = new TCPConnection(client, Remove);
            }
            catch (Exception ex)
            {
                // The client went away before we could read its address.
                Trace.WriteLine("SocketSharp: could not set up connection: " + ex.Message);
                client.Close();
                return;
            }

            lock (sync)
            {
                connections.Add(connection);
            }

            try
            {
                OnInboundConnection?.Invoke(connection);
            }
            catch (Exception ex)
            {
                // Handlers may be half subscribed; drop the client rather than serve it that way.
                Trace.WriteLine("SocketSharp: OnInboundConnection handler threw: " + ex);
                connection.Close();
            }

            // The read loop starts only after the handlers had their chance to subscribe.
            Task.Run(() => connection.RunAsync());
        }

        private void Remove(TCPConnection connection)
        {
            lock (sync)
            {
                connections.Remove(connection);
            }
        }
    }
}
