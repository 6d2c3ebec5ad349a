/*
 * Runs the player through a round in play. On PlayStop it applies the player's server-side win as
 * a negative BalanceOffset, or returns to "Ready" if the server has no bet for this player. On Win
 * it goes to "WinState" when TotalWin is above zero, and otherwise to "Ready". The local confirmed
 * bet is dropped when the state is left.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec;
using SolreTec.Common.Models;
using ZalmeNo.Internal.Proto;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPPlayFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Play";

        public SPPlayFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(PerformEnter);
            AddExit(ExitThis);
            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
        }

        private void PerformEnter()
        {
            PlayerStatus = EFruitPlayerStatus.Play;
            Model.Set(this.Field("ShowWaitPlate"), false);
            // BetReady switches here on PlayStop, so that same PlayStop is handled here on entry.
            if (GameStatus == EFruitGameStatus.PlayStop)
            {
                OnGameStatusChanged(EFruitGameStatus.PlayStop);
            }
        }

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            switch (state)
            {
                case EFruitGameStatus.PlayStop:
                    if (PlayerStateBet == null)
                    {
                        Parent.Change("Ready");
                    }
                    else
                    {
                        // The offset is the negated TotalWin, e.g. -500 for a win of 500.
                        BalanceOffset = -(long)PlayerStateBet.TotalWin;
                    }
                    break;
                case EFruitGameStatus.Win:
                    // A missing bet or a zero win goes to "Ready".
                    Parent.Change(PlayerStateBet is not { TotalWin: > 0 } ? "Ready" : "WinState");
                    break;
            }
        }

        private void ExitThis()
        {
            PlayerLocalConfirmedBet = null;
        }
    }
}
