/*
 * Hosts the main fruit-slot state machine on a scene object. On Awake it builds the shared model
 * with MaxPlayerCount 5 and the FSM with its states. On Start it puts the fruit client and updater
 * in place, starts the FSM at Init and subscribes to game events and state activations. Each frame
 * it ticks both the FSM and the updater with the frame delta, and it disposes the updater on
 * destroy.
 */
using FruitSlots.InternalFruit;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Tools;
using SolreTec.Internal.Proto;
using ZalmeNo.Internal.Proto.Stellar;
using System.Collections.Generic;
using UnityEngine;
using Event = org.ElvoMex.Core.FiniteStateMachine.Event;

namespace FruitSlots._SRC.FSM_Fruit {
    public class FruitSlotMain : Binder {
        private GameUpdater _gameUpdater;
        private List<ulong> _activatedStates = new List<ulong>();

        public FruitSlotMain() {
            AddAwake(Init);
            AddStart(StartFsm);
            AddUpdate(UpdateThis);
            AddDestroy(DestroyThis);
        }

        private void Init() {
            var initialParams = new Dictionary<string, object> { { "MaxPlayerCount", 5 } };
            Settings.Model = new GameModel(initialParams);
            Settings.Fsm = new FSM();
            // The same list instance is stored, so OnStateActivated changes it in place and then
            // calls Model.Refresh to announce the change.
            Model.Set("StateActivatedList", _activatedStates);
            CreateFsm(Settings.Fsm);
        }

        protected virtual void CreateFsm(FSM fsm) {
            fsm.Add(new SInitFruit(Settings.Model));
            fsm.Add(new SReadyFruit());
            fsm.Add(new SWaitRoundFruit());
            fsm.Add(new SPlayStartFruit());
            fsm.Add(new SPlayStopFruit());
            fsm.Add(new SWinFruit());
            CommonUtils.AddServiceStates(Settings.Fsm);
        }

        private void StartFsm() {
            // Runs before Fsm.Start, so the client is already in the model when Init is entered.
            SetGameClient();
            Settings.Fsm.Start("Init");
            CursorUtils.DisableCursor();
            AutoBind<PGameEvent>("OnGameEvent", SendFruitSlotEvent);
            AutoBind<ulong>("OnStateActivated", OnStateActivated);
        }

        private void SetGameClient() {
            // One FruitGameClient is stored as both FruitGameClient and DoubleGameClient and is
            // installed as the handler of the main client.
            var client = new FruitGameClient(Settings.Model, GlobalModelFields.MainGameClient);
            GlobalModelFields.MainGameClient.ClientHandler = client;
            Settings.Model.Set("FruitGameClient", client);
            Settings.Model.Set("DoubleGameClient", client);
            Settings.Model.Set("GameClient", GlobalModelFields.MainGameClient);
            _gameUpdater = new FruitGameUpdater(Settings.Model, GlobalModelFields.MainGameClient);
        }

        private void SendFruitSlotEvent(PGameEvent slotEvent) {
            // Forwards the event to every per-player FSM listed under playerfsms; when no list is
            // stored, the new empty list makes this do nothing.
            var fsms = Model.Get("playerfsms", new List<FSM>());
            fsms.ForEach(fsm => {
                fsm.Invoke("OnGameEvent", slotEvent);
            });
        }

        private void UpdateThis() {
            Settings.Fsm?.DoUpdate(Time.deltaTime);
            _gameUpdater?.DoUpdate(Time.deltaTime);
        }

        private void DestroyThis() {
            _gameUpdater?.Dispose();
        }

        private void OnStateActivated(ulong stateId) {
            // Keeps at most four distinct ids, oldest first, and ignores duplicates: adding e to
            // [a,b,c,d] drops a and gives [b,c,d,e].
            if (_activatedStates.Contains(stateId)) {
                return;
            }

            if (_activatedStates.Count > 3) {
                _activatedStates.RemoveAt(0);
            }

            _activatedStates.Add(stateId);
            Model.Refresh("StateActivatedList");
            Settings.Fsm.Invoke("OnStateActivatedListChanged");
        }
    }
}
