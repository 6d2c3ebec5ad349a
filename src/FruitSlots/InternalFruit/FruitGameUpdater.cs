using System;
using org.ElvoMex.Core.Model;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using UniRx;
using ZalmeNo.Internal.Proto.Stellar;

namespace FruitSlots.InternalFruit
{
    /// <summary>
    /// Polls the server for the fruit game's balances, timing each answer as the ping, and hands
    /// every answer to the game's client handler.
    /// </summary>
    public class FruitGameUpdater : GameUpdater
    {
        public FruitGameUpdater(DynamicModel model, IGameClientMainRequester gameClient) : base(model, gameClient)
        {
        }

        protected override IObservable<MwResponse> Request()
        {
            var request = new MwRequest { Module = PModule.PGamesFruitSlot, PlayersCount = GameClient.GetPlayerCount() };
            InsertMetric(request);
            var sent = DateTime.Now;
            return GameClient.Request(request)
                .ObserveOnMainThread()
                .Do(res =>
                {
                    if (!res.IsExpired) Model.Set("Ping", (int)DateTime.Now.Subtract(sent).TotalMilliseconds);
                });
        }

        protected override void ApplyResponse(MwResponse res)
        {
            Model.Set("LastSuccessResponseTime", DateTime.Now);
            GameClient.ClientHandler?.ResponseHandle(res);
        }
    }
}
