/*
 * Drives MainGameClient against a local GameServer over TCP, pumping engine frames and the
 * client's DoUpdate until replies arrive. The first test checks several things: that a reply
 * carries the request's Trx, that a hundred-name request is answered, that server pushes reach the
 * handler, and that requests come back expired once the server stops. It also checks that the
 * client finds a server restarted on the same port, asking its handler for a reconnect each time
 * it connects. The second test checks that DeviceNamesUpdater fills the cache for an unknown id
 * and raises OnDeviceNamesUpdated once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools.CacheDeviceNames;
using SolreTec.Internal.Proto;
using Stubs.GameServer;
using UniRx;
using ZalmeNo.Internal.Proto;
using ZalmeNo.Internal.Proto.Stellar;
using Xunit;

namespace Tests
{
    public class ClientTests : EngineTest
    {
        /// <summary>
        /// Keeps every push in order and counts reconnect requests, answering each with an empty
        /// observable so that no extra reply reaches the client.
        /// </summary>
        private class Handler : IGameClientHandler
        {
            public readonly List<MwResponse> Pushes = new List<MwResponse>();
            public int Reconnects;
            public void ResponseHandle(MwResponse clientResponse) => Pushes.Add(clientResponse);
            public IObservable<MwResponse> RequestReconnect()
            {
                Reconnects++;
                return Observable.Empty<MwResponse>();
            }
            public string LogResponse(MwResponse res) => "";
        }

        /// <summary>
        /// RunUntil's result is ignored, so this returns null when no reply arrives within the
        /// given seconds, and the caller's assertion fails on it.
        /// </summary>
        private static MwResponse Send(MainGameClient client, MwRequest request, float seconds = 5)
        {
            MwResponse response = null;
            client.Request(request).ObserveOnMainThread().Subscribe(r => response = r);
            RunUntil(() =>
            {
                client.DoUpdate(0.02f);
                return response != null;
            }, seconds);
            return response;
        }

        [Fact]
        public void MainClientMatchesRepliesCompressesExpiresAndReconnects()
        {
            var server = new GameServer();
            server.Start();
            var handler = new Handler();
            var client = new MainGameClient("token") { ClientHandler = handler };
            client.Init(new TcpConfig { Port = server.Port, SendTimeoutMs = 1000, ReconnectDelayMls = 100 }, log4net.LogManager.GetLogger("TEST"));

            var names = new PDeviceNames();
            for (var i = 0; i < 100; i++) names.DeviceIds.Add(new PDeviceName { ClientId = "cabinet", DeviceId = i.ToString() });
            // CopyFrom takes each argument as one byte, so trx is the two bytes 7 and 7.
            var trx = ByteStringOf(7);
            var reply = Send(client, new MwRequest { Names = names, Trx = trx });
            Assert.Equal(trx, reply.Trx);
            Assert.Equal("cabinet seat 99", reply.DeviceNames.DeviceIds[99].Name);
            Assert.Equal(1000, reply.Balances.Single(b => b.Place == 1).Value);
            // The first connection already counts: by the time the first reply is in,
            // RequestReconnect has been called once.
            Assert.Equal(1, handler.Reconnects);

            server.Broadcast(new MwResponse { GameEvent = new PGameEvent { Name = "jackpot" } });
            Assert.True(RunUntil(() => handler.Pushes.Count == 1));
            Assert.Equal("jackpot", handler.Pushes[0].GameEvent.Name);

            server.Stop();
            // With the server gone, the request still gets an answer, an expired response, within
            // Send's default five seconds.
            var expired = Send(client, new MwRequest());
            Assert.True(expired.IsExpired);

            var restarted = new GameServer();
            restarted.Start(server.Port);
            // The restarted server listens on the old port; ten seconds leave room for the
            // client's retries, and the reconnect count rises to two.
            Assert.NotNull(Send(client, new MwRequest(), 10));
            Assert.Equal(2, handler.Reconnects);
            client.Dispose();
            restarted.Stop();
        }

        private static Google.Protobuf.ByteString ByteStringOf(byte b) => Google.Protobuf.ByteString.CopyFrom(b, b);

        [Fact]
        public void DeviceNamesUpdaterAsksForUnknownIdsOnce()
        {
            var server = new GameServer();
            server.Start();
            var client = new MainGameClient("token");
            client.Init(new TcpConfig { Port = server.Port }, log4net.LogManager.GetLogger("TEST"));
            var cache = new DeviceNamesCache();
            var model = Model.Instance;
            var updated = 0;
            model.EventManager.Bind("OnDeviceNamesUpdated", () => updated++);
            // The updater is given the cache, the client and the model whose EventManager the
            // counter above is bound to.
            var updater = new DeviceNamesUpdater(cache, client, PModule.PGamesFruitSlot, model);

            Assert.Null(cache.GetName("cab", "2"));
            Assert.True(RunUntil(() =>
            {
                client.DoUpdate(0.02f);
                updater.DoUpdate(0.02f);
                return cache.GetName("cab", "2") != null;
            }));
            // Two more seconds of updater time and two frames after the name arrives must leave
            // nothing pending and no second update event, so a cached id is not asked for again.
            for (var i = 0; i < 40; i++) updater.DoUpdate(0.05f);
            Frames(2);
            Assert.Equal("cab seat 2", cache.GetName("cab", "2"));
            Assert.Equal(0, cache.GetNotCachedNames().DeviceIds.Count);
            Assert.Equal(1, updated);
            client.Dispose();
            server.Stop();
        }
    }
}
