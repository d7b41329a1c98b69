// Stand-in for the SocketSharp library, written for this project (not the library itself).
using System;
using System.Threading.Tasks;
using SocketSharp.Exceptions;

namespace SocketSharp
{
    /// <summary>
    /// One framed connection. Every message on the wire is a 4-byte big-endian length followed by
    /// that many bytes.
    /// </summary>
    public interface IChannel
    {
        /// <summary>Raised once for every whole message received.</summary>
        event Action<ReceiveContext> OnReceive;

        /// <summary>Raised once when the connection is closed (locally or remotely) or fails.</summary>
        event Action<ConnectionException> OnConnectionException;

        /// <summary>Sends one framed message. Returns the number of bytes written, or 0 if the connection is gone.</summary>
        int Send(byte[] data);

        /// <summary>Asynchronous version of <see cref="Send"/>.</summary>
        Task<int> SendAsync(byte[] data);

        /// <summary>Closes the connection. Calling it more than once does nothing.</summary>
        void Close();
    }
}
