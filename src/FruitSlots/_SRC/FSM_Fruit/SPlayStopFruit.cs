/*
 * Stop phase: on entry it passes the sectors of the stored round State to the reels, and when the
 * reels report OnFieldAnimationComplete it moves to Win.
 */
using FruitSlots._SRC.Data;
using System.Linq;

namespace FruitSlots._SRC.FSM_Fruit {
    public class SPlayStopFruit : ASGameBaseFruit {
        public override string StateName => "PlayStop";
        public override EFruitGameStatus GameStatus => EFruitGameStatus.PlayStop;

        public SPlayStopFruit() {
            AddEnter(EnterThis);
            Bind("OnFieldAnimationComplete", OnFieldAnimationComplete);
        }

        public void EnterThis() {
            Model.EventManager.Invoke("OnReelsStop", State.Sectors.ToArray());
        }

        private void OnFieldAnimationComplete() {
            Parent.Change("Win");
        }
    }
}
