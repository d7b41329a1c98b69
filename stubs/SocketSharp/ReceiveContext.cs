// Stand-in for the SocketSharp library, written for this project (not the library itself).

namespace SocketSharp
{
    /// <summary>One received message.</summary>
    public class ReceiveContext
    {
        public ReceiveContext(byte[] payload)
        {
            Payload = payload;
        }

        /// <summary>The message bytes, without the length prefix.</summary>
        public byte[] Payload { get; }
    }
}
