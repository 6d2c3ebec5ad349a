/*
 * Bet countdown before a round. Entry sets the timer to 3 and plays a countdown sound. Each 1 s
 * tick decrements the timer and returns to Ready if no confirmed bets remain. Otherwise it
 * publishes the remaining time, and when the timer reaches zero it plays the final sound and moves
 * to PlayStart.
 */
using FruitSlots._SRC.Data;
using ZalmeNo.Internal.Proto.Stellar;
using System.Collections.Generic;
using System.Linq;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SWaitRoundFruit : ASGameBaseFruit {
        public override string StateName => "WaitRound";
        public override EFruitGameStatus GameStatus => EFruitGameStatus.Bet;

        private const int TimeRoundLong = 3;
        private const int TimeRoundShort = 3;

        private int _timeSec;
        private bool _isShortRound;

        public SWaitRoundFruit() {
            AddEnter(EnterThis);
            AddLoop(OnTimer, 1f, 1f);
        }

        private void EnterThis() {
            _timeSec = TimeRoundLong;
            _isShortRound = false;
            Model.Set("RoundTimerTime", _timeSec);
            Model.EventManager.Invoke("OnSoundManagerPlay", "countdown");
        }

        private void OnTimer() {
            // Trace: the timer starts at 3 on entry, and ticks give 2, 1 and then 0 on the third
            // tick, which starts the round.
            _timeSec--;

            var playerBets = GetPlayerBets();
            if (playerBets.Count == 0) {
                Parent.Change("Ready");
                Model.Set("RoundTimerTime", 0);
                return;
            }

            Model.Set("RoundTimerTime", _timeSec);
            if (_timeSec <= 0) {
                Model.EventManager.Invoke("OnSoundManagerPlay", "countdown_final");
                Parent.Change("PlayStart");
                return;
            }

            Model.EventManager.Invoke("OnSoundManagerPlay", "countdown");
        }

        public void CheckRoundTime(List<PInstantFruitSlotBet> playerBets) {
            if (_isShortRound) {
                return;
            }

            // All is true when every active slot has a bet and also when no slot is active; in
            // either case the timer is cut to TimeRoundShort at most once per entry.
            if (Enumerable.Range(1, MaxPlayers).Where(index => Model.GetBool($"P{index}PlayerActiveStatus", false))
                .All(index => playerBets.FirstOrDefault(b => b.PlaceId == index) != null)) {
                _isShortRound = true;
                if (_timeSec > TimeRoundShort) {
                    _timeSec = TimeRoundShort;
                }
            }
        }
    }
}
