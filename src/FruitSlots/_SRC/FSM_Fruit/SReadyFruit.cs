/*
 * Idle betting phase with Bet status. Every 0.5 s it moves to WaitRound as soon as any confirmed
 * bet exists, or otherwise to the reload state if one is named. It marks the field idle once more
 * than 10 s have passed since entry.
 */
using FruitSlots._SRC.Data;
using SolreTec;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using UniRx;
using UnityEngine;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SReadyFruit : ASGameBaseFruit {
        public override string StateName => "Ready";
        public override EFruitGameStatus GameStatus => EFruitGameStatus.Bet;

        private DateTime _timeReadyStart;

        public SReadyFruit() {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            AddLoop(CheckUpdate, 0.5f);
            AddLoop(CheckIdleActive, 0.5f);
            Bind("OnStateActivatedListChanged", CheckIdleActive);
        }

        public void EnterThis() {
            _timeReadyStart = DateTime.Now;
            CheckIdleActive();
        }

        private void CheckIdleActive() {
            // Recomputed on a loop and when the activated-state list changes: for example, it is
            // false 9 s after entry and true 10.5 s after entry.
            Model.Set("FieldIdleActive", DateTime.Now.Subtract(_timeReadyStart).TotalSeconds > 10);
        }

        private void CheckUpdate() {
            var bets = GetPlayerBets();
            if (bets.Count > 0) {
                Parent.Change("WaitRound");
                return;
            }

            var reloadPage = CommonUtils.GetReloadStateName();
            if (!string.IsNullOrEmpty(reloadPage)) {
                Parent.Change(reloadPage);
            }
        }

        private void ExitThis() {
            // Both flags are cleared on exit, so FieldIdleActive reads false outside Ready.
            Model.Set("LastStateActivated", false);
            Model.Set("FieldIdleActive", false);
        }
    }
}
