/*
 * Starts a round. On entry it signals the reels to spin and sends each confirmed bet the player
 * can afford to the server. The response's previous state becomes the pending win state, and the
 * balance of each bet's place is adjusted. A failed request is retried after 0.5 s through a path
 * that the 0.1 s loop advances. The state moves to PlayStop only after a result exists and at
 * least 2 s have passed since entry.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using System.Linq;
using UniRx;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SPlayStartFruit : ASGameBaseFruit {
        public override string StateName => "PlayStart";
        public override EFruitGameStatus GameStatus => EFruitGameStatus.PlayStart;


        /// <summary>
        /// Null until the server answers, and CheckComplete waits on it.
        /// </summary>
        private PInstantFruitSlotState _winState;
        private DateTime _timePlayStart;
        private CPath _path;

        public SPlayStartFruit() {
            AddEnter(EnterThis);
            AddLoop(UpdatePath, 0.1f);
            AddLoop(CheckComplete, 0.1f);
        }

        public void EnterThis() {
            _winState = null;
            _timePlayStart = DateTime.Now;
            Model.EventManager.Invoke("OnReelsStart");
            SendPlayerBets();
        }

        private void UpdatePath() {
            _path?.DoUpdate(0.1f);
        }

        private void CheckComplete() {
            if (_winState == null) {
                return;
            }

            // Minimum spin time: a response that arrives after 0.5 s still waits until 2000 ms
            // after entry.
            if (!(DateTime.Now.Subtract(_timePlayStart).TotalMilliseconds > 2000)) {
                return;
            }

            // SPlayStopFruit reads the stop sectors from State, so the result must be stored
            // before the change.
            State = _winState;
            Parent.Change("PlayStop");
        }

        private void SendPlayerBets() {
            var request = new PInstantFruitSlotGameRequest();
            var stateId = Model.Get<PInstantFruitSlotStates>("States").CurrentState.Id;
            request.PlaceBet.AddRange(
                GetPlayerBets()
                    .Where(b => b.Places.Sum(p => p.BetCount) <= Model.GetLong($"P{b.PlaceId}BalanceReal") / Model.GetInt("BetCost", 1))
            );
            foreach (var bet in request.PlaceBet) {
                // Each sent bet locks balance updates until the response handler clears the lock
                // for that place.
                Model.Set($"P{bet.PlaceId}UpdateBalanceLock", true);
                bet.StateId = stateId;
            }

            Client
                .Request(request)
                .ObserveOnMainThread()
                .Subscribe(
                    res => {
                        _winState = res.ResponseFruit.States.PrevState;
                        foreach (var bet in _winState.Bets) {
                            // The offset is the negated win of that place, after which the lock is
                            // cleared and a hard balance refresh is requested.
                            Model.Set($"P{bet.PlaceId}BalanceOffset", -(long) bet.TotalWin);
                            Model.Set($"P{bet.PlaceId}UpdateBalanceLock", false);
                            Model.EventManager.Invoke($"OnP{bet.PlaceId}UpdateBalanceHard");
                        }
                    },
                    err => {
                        // Retries the whole send, filtering included, after 0.5 s, and the path
                        // only advances through UpdatePath.
                        _path = CPath.Create().Wait(0.5f).Action(SendPlayerBets);
                        Log.Error(err);
                    });
        }
    }
}
