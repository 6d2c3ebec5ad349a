/*
 * Each seat's component builds a fresh FSM on Bind with its ten seat states and appends it to the
 * model's shared "playerfsms" list. It routes the seat's device and win-offset events into the
 * FSM, then starts it in "Init". Every update ticks the FSM with the frame's delta time, and
 * Unbind removes it from the list again.
 */
using System.Collections.Generic;
using FruitSlots._SRC.FSM_PlayerFruit;
using FruitSlots._SRC.FSM_PlayerFruit.MiniGame;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Device;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace FruitSlots._SRC.Core
{
    /// <summary>
    /// One seat: builds its FSM with every seat state, lists it in "playerfsms", hands it the
    /// seat's buttons and win offsets, and ticks it.
    /// </summary>
    public class FruitPlayer : AIndexedBinder
    {
        private FSM _fsm;

        public FruitPlayer()
        {
            AddUpdate(UpdateThis);
        }

        protected override void Bind()
        {
            base.Bind();
            _fsm = new FSM();
            _fsm.Add(new SPInitFruit(Index, Model));
            _fsm.Add(new SPReadyFruit(Index, Model));
            _fsm.Add(new SPBetReadyFruit(Index, Model));
            _fsm.Add(new SPBetRoundNext(Index, Model));
            _fsm.Add(new SPPlayFruit(Index, Model));
            _fsm.Add(new SPWinFruit(Index, Model));
            _fsm.Add(new SPReadyHilo(Index, Model));
            _fsm.Add(new SPRiskWin(Index, Model));
            _fsm.Add(new SPLoseFruit(Index, Model));
            _fsm.Add(new SPErrorFruit(Index, Model));

            // The first seat creates the list and stores it back. Later seats append to the same
            // stored list.
            var fsms = Model.Get("playerfsms", new List<FSM>());
            fsms.Add(_fsm);
            Model.Set("playerfsms", fsms);

            AutoBind<ECustomInputCode, bool>(Event("DeviceEvent"), (key, pressed) => _fsm.Invoke("OnDeviceEvent", key, pressed));
            AutoBind<long>(Event("WinOffset"), offset => _fsm.Invoke("OnWinOffset", offset));
            // The FSM is started only after all states and event bindings are in place.
            _fsm.Start("Init");
        }

        protected override void Unbind()
        {
            base.Unbind();
            // Removes this seat's FSM by reference. If no list is stored, Remove acts on a new
            // empty list and does nothing.
            Model.Get("playerfsms", new List<FSM>()).Remove(_fsm);
        }

        private void UpdateThis()
        {
            // The null check covers updates that come before Bind has built the FSM.
            _fsm?.DoUpdate(Time.deltaTime);
        }
    }
}
