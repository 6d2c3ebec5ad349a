/*
 * Per-player state after a risk win. Entry marks the player as winning, takes DoubleWin (0 when
 * absent) as the win and shows it through the player's win message. A one-shot action then moves
 * to ReadyHilo.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame {
    public class SPRiskWin: AStatePlayerBaseFruit {
        public override string StateName => "RiskWin";

        public SPRiskWin(int playerIndex, DynamicModel model) : base(playerIndex, model) {
            AddEnter(PerformEnter);
            AddOne(Change, 2f);
        }

        private void PerformEnter() {
            PlayerStatus = EFruitPlayerStatus.Win;
            Win = Model.GetLong("DoubleWin", 0);
            Model.EventManager.Invoke(Event("ShowWinMessage"), Win, 0.9f);
        }

        private void Change() {
            Parent.Change("ReadyHilo");
        }
    }
}
