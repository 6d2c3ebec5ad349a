/*
 * Tracks the model's GameState field: the status hook runs only when the status differs from the
 * last one seen, and ApplyState runs on every update, including the first read at start.
 */
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame.UI.State
{
    /// <summary>
    /// Follows the model's "GameState": every new state goes to ApplyState, and a change of status
    /// first to SetBetStatus, SetPlayStatus or SetLoseStatus.
    /// </summary>
    public abstract class ARocketStateBehaviour : Binder
    {
        /// <summary>
        /// The last status seen; it is null at first, so the first non-null state always counts as
        /// a change.
        /// </summary>
        private PEventGameState? _status;

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<MwGameState>(Constants.OnChanged("GameState"), OnGameState);
            // Reads the current value once so the view is right before any change event fires.
            OnGameState(Model.Get<MwGameState>("GameState"));
        }

        private void OnGameState(MwGameState state)
        {
            if (state != null && state.Status != _status)
            {
                _status = state.Status;
                switch (state.Status)
                {
                    case PEventGameState.Bet: SetBetStatus(); break;
                    case PEventGameState.Play: SetPlayStatus(); break;
                    case PEventGameState.Lose: SetLoseStatus(); break;
                }
            }
            ApplyState(state);
        }

        protected abstract void ApplyState(MwGameState state);
        protected abstract void SetBetStatus();
        protected abstract void SetPlayStatus();
        protected abstract void SetLoseStatus();
    }
}
