/*
 * Copies fruit slot response data into the models: display settings, client flags, banner URL, bet
 * cost and the state list. It announces the current state id through the OnStateActivated event.
 * It also overrides the balance pre-update so that a negative balance per place is absorbed into a
 * stored offset.
 */
using System;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Settings;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;

namespace FruitSlots.InternalFruit
{
    public class GameClientFruitSlotModule : AGameClientModule
    {
        public GameClientFruitSlotModule(DynamicModel model) : base(model)
        {
        }

        public override void OnResponseHandler(MwResponse res)
        {
            // The base handler runs for every response, including those without a fruit part.
            base.OnResponseHandler(res);

            if (res.ResponseFruit == null)
            {
                return;
            }

            if (res.ResponseFruit.Info != null)
            {
                UpdateInfo(res.ResponseFruit.Info.StateName,
                    res.ResponseFruit.Info.ValueFormat, res.ResponseFruit.Info.Language);

                org.ElvoMex.Core.Settings.Model.Set("VideoUrl", res.ResponseFruit.Info.BannerUrl);
                
                UpdateFlagLogo(res.ResponseFruit.Info.DisableLogo);
                UpdateClientFlags(res.ResponseFruit.Info.Flags.ToList());

                // The bet is truncated to int before it is stored as "BetCost".
                org.ElvoMex.Core.Settings.Model.Set("BetCost", (int)res.ResponseFruit.Info.Bet);
            }

            if (res.ResponseFruit.States != null)
            {
                org.ElvoMex.Core.Settings.Model.Set("States", res.ResponseFruit.States);
                Model.EventManager.Invoke("OnStateActivated", res.ResponseFruit.States.CurrentState.Id);
            }
        }

        /// <summary>
        /// Example: offset 0 and value -30 give overflow -30, so the offset becomes 30 and
        /// OnP1WinOffset fires with 30. A later value of -30 then sums to 0 and changes nothing.
        /// P{place}WinOffsetBlock suppresses the adjustment.
        /// </summary>
        protected override void PreUpdateBalance(int place, long value)
        {
            long offset = Model.GetLong($"P{place}BalanceOffset");

            long overflow = value + offset;

            if (overflow < 0 && !Model.GetBool($"P{place}WinOffsetBlock"))
            {
                Model.Set($"P{place}BalanceOffset", offset - overflow);
                Model.EventManager.Invoke($"OnP{place}WinOffset", Math.Abs(overflow));
            }
        }
    }
}
