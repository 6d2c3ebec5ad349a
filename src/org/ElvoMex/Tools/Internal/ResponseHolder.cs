using System;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// A sent request waiting for its reply: who gets the reply, and since when it waits.
    /// </summary>
    public class ResponseHolder<RS>
    {
        public ByteString Id { get; }
        public DateTime Registered { get; } = DateTime.Now;
        public IObserver<RS> Observer { get; set; }

        public ResponseHolder(ByteString id)
        {
            Id = id;
        }
    }
}
