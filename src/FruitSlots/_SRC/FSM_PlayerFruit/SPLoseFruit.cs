/*
 * Marks the player as having lost, sends a Lose tooltip with BetCost and zero amounts, and asks
 * for the lose message. A loop every 0.2 then checks the game status and returns to "Ready" once
 * betting reopens.
 */
using FruitSlots._SRC.Core;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Models;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPLoseFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "LoseState";

        public SPLoseFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddLoop(WaitBetState, 0.2f);
        }

        private void Enter()
        {
            PlayerStatus = EFruitPlayerStatus.Lose;
            // The arguments are tooltip type, BetCost, 0 and 0L, in that order.
            Model.EventManager.Invoke(Event("ShowTooltip"), SModelTooltipType.Lose, BetCost, 0, 0L);
            Model.EventManager.Invoke(Event("ShowLoseMessage"));
        }

        private void WaitBetState()
        {
            if (GameStatus == EFruitGameStatus.Bet) Parent.Change("Ready");
        }
    }
}
