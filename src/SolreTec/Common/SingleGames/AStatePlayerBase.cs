/*
 * Base for a per-seat state. It keeps the seat index and model and derives seat-specific event
 * names. It exposes the seat's balances, last input time and stats as model-backed properties, and
 * records the time of each device input while this state is current.
 */
using System;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using SolreTec.Common.Models;

namespace SolreTec.Common.SingleGames
{
    /// <summary>
    /// A state of one seat's FSM. The seat's values live in the game model under "P{index}...".
    /// </summary>
    public abstract class AStatePlayerBase : AState
    {
        public int PlayerIndex { get; }
        public DynamicModel Model { get; }

        protected AStatePlayerBase(int playerIndex, DynamicModel model)
        {
            PlayerIndex = playerIndex;
            Model = model;
            Bind<ECustomInputCode, bool>("OnDeviceEvent", CheckLastInput);
        }

        /// <summary>
        /// This seat's event: "WinShow" gives "OnP1WinShow" for seat 1.
        /// </summary>
        protected string Event(string name)
        {
            return $"OnP{PlayerIndex}{name}";
        }

        /// <summary>
        /// Each property reads and writes the model on every access and caches nothing, so when
        /// other code sets P{index}BalanceReal the change is seen at once.
        /// </summary>
        protected long BalanceReal
        {
            get => Model.GetLong(this.Field("BalanceReal"));
            set => Model.Set(this.Field("BalanceReal"), value);
        }

        protected long BalanceOffset
        {
            get => Model.GetLong(this.Field("BalanceOffset"));
            set => Model.Set(this.Field("BalanceOffset"), value);
        }

        protected DateTime LastInputTime
        {
            // DateTime.MinValue is returned when no input has been recorded for this seat.
            get => Model.Get(this.Field("LastInputTime"), DateTime.MinValue);
            set => Model.Set(this.Field("LastInputTime"), value);
        }

        protected SolreTec.GameStats.GameStats Stats
        {
            get => Model.Get<SolreTec.GameStats.GameStats>(this.Field("GameStats"));
            set => Model.Set(this.Field("GameStats"), value);
        }

        protected virtual void CheckLastInput(ECustomInputCode key, bool value)
        {
            LastInputTime = DateTime.Now;
        }
    }
}
