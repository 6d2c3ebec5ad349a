using System.Collections.Generic;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;

namespace SolreTec.Common.SingleGames
{
    /// <summary>
    /// A state of a game's main FSM, over the game model, able to tell every seat's FSM.
    /// </summary>
    public abstract class AMainState : AState
    {
        protected DynamicModel Model { get; }

        protected AMainState() : this(org.ElvoMex.Core.Settings.Model.Instance)
        {
        }

        protected AMainState(DynamicModel model)
        {
            Model = model;
        }

        protected void InvokeAllPlayers(string name, params object[] args)
        {
            foreach (var fsm in Model.Get("playerfsms", new List<FSM>()))
            {
                fsm.Invoke(name, args);
            }
        }
    }
}
