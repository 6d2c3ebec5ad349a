/*
 * Shows the bet cost as localized text, refreshing it at start, on OnBetCostChanged and whenever
 * ValueFormat changes in the settings model.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using SolreTec;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC
{
    public class BetTooltip : Binder
    {
        [SerializeField] private TMP_Text betText;

        public BetTooltip()
        {
            AddStart(PerformStart);
            AddDestroy(PerformDestroy);
        }

        private void PerformStart()
        {
            
            AutoBind("OnBetCostChanged", UpdateBetCost);
            // This is bound by hand on the settings model's event manager and is paired with the
            // UnBind in PerformDestroy.
            org.ElvoMex.Core.Settings.Model.EventManager.Bind(Constants.OnChanged("ValueFormat"), UpdateBetCost);
            
            // Initial fill, so the text is correct before any change event arrives.
            UpdateBetCost();

        }

        private void UpdateBetCost()
        {
            var cost = Model.GetInt("BetCost");
            // The value passes through GameUtils.FormatValue, which is why a ValueFormat change
            // calls for a redraw.
            betText.text = Text.Get( "app.fruit_slot.bet_count" , GameUtils.FormatValue(cost));
        }

        private void PerformDestroy()
        {
            org.ElvoMex.Core.Settings.Model.EventManager.UnBind(Constants.OnChanged("ValueFormat"), UpdateBetCost);
        }
    }
}
