/*
 * Loads the player's GameStats from the model, or a new one if none is stored, on entry. It then
 * goes to "Ready" through CheckInit, registered with AddOne and 0.1.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Models;
using SolreTec.GameStats;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPInitFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Init";

        public SPInitFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            AddOne(CheckInit, 0.1f);
        }

        private void EnterThis()
        {
            Stats = Model.Get(this.Field("GameStats"), new GameStats());
        }

        private void CheckInit()
        {
            Parent.Change("Ready");
        }
    }
}
