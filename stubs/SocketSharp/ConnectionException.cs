// Stand-in for the SocketSharp library, written for this project (not the library itself).
using System;

namespace SocketSharp.Exceptions
{
    /// <summary>Describes why a connection ended.</summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message)
            : base(message)
        {
        }

        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
