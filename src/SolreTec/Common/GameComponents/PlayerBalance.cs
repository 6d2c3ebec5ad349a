using org.ElvoMex.Core;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;

namespace SolreTec.Common.GameComponents
{
    /// <summary>
    /// A seat's balance as the player sees it: the real balance plus the offset that holds back a
    /// win. It holds still while the seat's balance is locked, and updates at once on a hard
    /// update.
    /// </summary>
    public class PlayerBalance : AIndexedBinder
    {
        [SerializeField] private TMP_Text _text;

        private long? _shown;

        private string Field(string name) => $"P{Index}{name}";

        protected override void Bind()
        {
            base.Bind();
            AutoBind(Constants.OnChanged(Field("BalanceReal")), UpdateBalance);
            AutoBind(Constants.OnChanged(Field("BalanceOffset")), UpdateBalance);
            AutoBind(Constants.OnChanged(Field("UpdateBalanceLock")), UpdateBalance);
            AutoBind(Event("UpdateBalanceHard"), Show);
            UpdateBalance();
        }

        private void UpdateBalance()
        {
            if (Model.GetBool(Field("UpdateBalanceLock"))) return;
            Show();
        }

        private void Show()
        {
            var balance = Model.GetLong(Field("BalanceReal")) + Model.GetLong(Field("BalanceOffset"));
            _text.text = balance.FormatValue();
            if (_shown == balance) return;
            _shown = balance;
            Model.EventManager.Invoke("OnLocalBalanceChange", Index, balance);
        }
    }
}
