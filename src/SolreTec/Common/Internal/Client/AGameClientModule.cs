/*
 * Copies the shared parts of a server response into the game model: each place's real balance, the
 * jackpot list, the player count, and any game event as an OnGameEvent call. Subclasses extend
 * OnResponseHandler and hook PreUpdateBalance, and helper setters store info, logo and client-flag
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Translation;
using SolreTec.Common.Internal.Middleware;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// Applies a server response to the game model: balances, jackpots, the players count and game
    /// events here; a game's module adds its own part.
    /// </summary>
    public abstract class AGameClientModule
    {
        public DynamicModel Model { get; set; }

        protected AGameClientModule(DynamicModel model)
        {
            Model = model;
        }

        public virtual void OnResponseHandler(MwResponse res)
        {
            // Empty lists and a zero player count are treated as absent, so the previous model
            // values stay in place.
            if (res.Balances.Count > 0)
            {
                Model.Set("AllServerBalances", res.Balances.ToList());
                foreach (var balance in res.Balances)
                {
                    // PreUpdateBalance runs before the store, so an override can still read the
                    // old value; place 2 writes P2BalanceReal.
                    PreUpdateBalance((int)balance.Place, balance.Value);
                    Model.Set($"P{balance.Place}BalanceReal", balance.Value);
                }
            }
            if (res.Jackpots.Count > 0)
            {
                Model.Set("Jackpots", res.Jackpots.ToList());
            }
            if (res.PlayersCount > 0)
            {
                Model.Set("PlayersCount", res.PlayersCount);
            }
            if (res.GameEvent != null)
            {
                Model.EventManager.Invoke("OnGameEvent", res.GameEvent);
            }
        }

        /// <summary>
        /// Runs before a place's new server balance is stored.
        /// </summary>
        protected virtual void PreUpdateBalance(int place, long value)
        {
        }

        protected void UpdateInfo(string stateName, string valueFormat, string language)
        {
            Model.Set("StateName", stateName);
            Model.Set("ValueFormat", valueFormat);
            Model.Set("Language", language);
            // Also switches the translation language, not just the stored field.
            Text.SetLanguage(language);
        }

        protected void UpdateFlagLogo(bool disableLogo)
        {
            Model.Set("DisableLogo", disableLogo);
        }

        protected void UpdateClientFlags(List<string> flags)
        {
            Model.Set("ClientFlags", flags);
        }
    }
}
