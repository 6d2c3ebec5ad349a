/*
 * Drives the native TCP transport against a real loopback listener and checks the client response
 * processor with middleware messages. The transport test covers framing in both directions,
 * reassembly of split reads, prompt drop reporting and a transport closed right after Init. The
 * processor test follows three pending requests through a reply, an error and a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Internal.Transports;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Middleware;
using Xunit;

namespace Tests
{
    public class TransportTests
    {
        /// <summary>
        /// Builds the wire form: a 4-byte length from BitConverter in host byte order, then the
        /// UTF-8 bytes. For example, "hello" becomes 4 + 5 = 9 bytes.
        /// </summary>
        private static byte[] Frame(string text)
        {
            var payload = Encoding.UTF8.GetBytes(text);
            return BitConverter.GetBytes(payload.Length).Concat(payload).ToArray();
        }

        private static bool Wait(Func<bool> done)
        {
            // Returns false after five seconds, so a missed condition fails its Assert instead of
            // hanging.
            return SpinWait.SpinUntil(done, TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void TransportFramesMessagesReportsADropAtOnceAndStaysClosedOnDisconnect()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new ConcurrentQueue<string>();
            var connected = 0;
            var disconnected = 0;
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var transport = new NativeTcpTransport();
            transport.Init(new TcpConfig { Port = port }, () => connected++, () => disconnected++,
                data => received.Enqueue(Encoding.UTF8.GetString(data.Array, data.Offset, data.Count)));
            using var peer = listener.AcceptTcpClient();
            var stream = peer.GetStream();
            Assert.True(Wait(() => connected == 1));
            Assert.True(transport.IsConnected());

            transport.Send(new ArraySegment<byte>(Encoding.UTF8.GetBytes("hello")));
            var header = new byte[9];
            var read = 0;
            while (read < 9) read += stream.Read(header, read, 9 - read);
            Assert.Equal(Frame("hello"), header);

            // Two frames arrive in one write, and the third is split inside its length prefix with
            // a pause. The transport must therefore both split and join reads.
            stream.Write(Frame("one").Concat(Frame("two")).ToArray());
            var split = Frame("three");
            stream.Write(split, 0, 2);
            stream.Flush();
            Thread.Sleep(100);
            stream.Write(split, 2, split.Length - 2);
            Assert.True(Wait(() => received.Count == 3));
            Assert.Equal(new[] { "one", "two", "three" }, received);

            var dropped = DateTime.Now;
            peer.Close();
            Assert.True(Wait(() => disconnected == 1));
            // The drop must be reported within one second of the peer closing.
            Assert.True(DateTime.Now - dropped < TimeSpan.FromSeconds(1));
            transport.Dispose();

            // A transport disconnected right after Init must leave any connection it opened
            // closed. Each pending one must read 0 (end of stream), and ReceiveTimeout keeps the
            // read from blocking forever.
            var stopped = new NativeTcpTransport();
            stopped.Init(new TcpConfig { Port = port }, () => { }, () => { }, _ => { });
            stopped.Disconnect();
            Thread.Sleep(500);
            while (listener.Pending())
            {
                using var late = listener.AcceptTcpClient();
                late.ReceiveTimeout = 1000;
                Assert.Equal(0, late.GetStream().Read(new byte[1], 0, 1));
            }
            listener.Stop();
        }

        [Fact]
        public void ProcessorMatchesRepliesFailsAndExpiresPendingRequests()
        {
            // The first argument sets IsExpired on what it gets. Later that flag turns up on a
            // reply, so an expiry reaches the observer as a flagged reply after the 0.3 timeout.
            var processor = new ClientResponseProcessor<MwRequest, MwResponse>(r => r.IsExpired = true, 0.3f, new TcpStats(10, 30))
            {
                GetRequestId = r => r.Trx,
                GetResponseId = r => r.Trx,
            };
            MwRequest Request(byte id) => new MwRequest { Trx = ByteString.CopyFrom(id) };
            var replies = new List<MwResponse>();
            var errors = new List<Exception>();
            IObserver<MwResponse> Observer() => System.Reactive.Observer.Create<MwResponse>(replies.Add, errors.Add);

            processor.Register(Request(1)).Observer = Observer();
            processor.Register(Request(2)).Observer = Observer();
            processor.Register(Request(3)).Observer = Observer();
            Assert.Equal(3, processor.PendingCount);

            // Reply 1 is delivered. Id 9 matches nothing, the error for 1 comes after its reply
            // and has no effect, and the error for 2 fails that request. Only request 3 is left to
            // expire.
            processor.ProcessResponse(new MwResponse { Trx = ByteString.CopyFrom(1), PlayersCount = 4 });
            processor.ProcessResponse(new MwResponse { Trx = ByteString.CopyFrom(9) });
            processor.ProcessError(ByteString.CopyFrom(1), new Exception("late"));
            processor.ProcessError(ByteString.CopyFrom(2), new Exception("failed"));
            Assert.Equal(4, replies.Single().PlayersCount);
            Assert.Equal("failed", errors.Single().Message);

            Assert.True(Wait(() => replies.Count == 2));
            Assert.True(replies[1].IsExpired);
            Assert.Equal(0, processor.PendingCount);
            processor.Dispose();
        }
    }
}
