/*
 * Win phase: PerformChange, registered with AddOne at 4, returns the FSM to Ready. Leaving fires
 * StopWinAnim, which Reels handles by resetting all sectors.
 */
using FruitSlots._SRC.Data;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SWinFruit : ASGameBaseFruit {
        public override string StateName => "Win";
        public override EFruitGameStatus GameStatus => EFruitGameStatus.Win;

        public SWinFruit() {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            AddOne(PerformChange, 4f);
        }

        public void EnterThis() {
        }

        private void PerformChange() {
            Parent.Change("Ready");
        }

        public void ExitThis() {
            Model.EventManager.Invoke("StopWinAnim");
        }
    }
}
