/*
 * Init state for the fruit game. It asks the server for game info through the fruit client and
 * reports the game ready only after an OnLoadComplete event arrives. The request's success and
 * failure callbacks update the base class's InfoApplied and InfoRequested flags on the main
 * thread.
 */
using FruitSlots.InternalFruit;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using UniRx;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SInitFruit : SInit {
        public override string StateName => "Init";

        /// <summary>
        /// Set by OnLoadComplete and not cleared here, so once it is set, later readiness checks
        /// keep passing.
        /// </summary>
        private bool _loadComplete;

        private IGameClientRequester<PInstantFruitSlotGameRequest> Client =>
            Model.Get<IGameClientRequester<PInstantFruitSlotGameRequest>>("FruitGameClient");

        public SInitFruit(DynamicModel model) : base(model) {
            Bind("OnLoadComplete", OnLoadComplete);
        }

        protected void OnLoadComplete() {
            _loadComplete = true;
        }

        public override void RequestGameInfo() {
            Client
                .Request(new PInstantFruitSlotGameRequest { Info = new PInstantFruitSlotInfo() })
                .Select(res => {
                    // A response without Info is turned into an error, so it goes to the error
                    // callback and never sets InfoApplied.
                    if (res.ResponseFruit.Info == null) {
                        throw new NullReferenceException("Info is NULL");
                    }

                    return res;
                })
                .ObserveOnMainThread()
                .Subscribe(
                    res => {
                        InfoApplied = true;
                        InfoRequested = false;
                    },
                    error => {
                        // On failure only InfoRequested is cleared, and InfoApplied stays false.
                        InfoRequested = false;
                        Log.Error(error);
                    }
                );
        }

        public override bool CheckGameReady() {
            return _loadComplete;
        }
    }
}
