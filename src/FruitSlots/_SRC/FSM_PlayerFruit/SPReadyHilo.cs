/*
 * The seat's double-up state. On entry it clears the request flag, marks the seat as winning and
 * offers the risk sectors followed by the cancel sector. It puts the cursor on the first of these
 * and lights them all. On release, ESC or Select on cancel collects the win, while Select on a
 * risk sector sends a double request. While that request is pending, _requesting blocks any
 * further choice. A reply sets the win and balance offset and moves to RiskWin or LoseState, while
 * an error clears the flag and goes to the error state.
 */
using System;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// Double-up: select on a risk sector stakes the win, which the server doubles or loses;
    /// the cancel sector or ESC collects it and returns to Ready.
    /// </summary>
    public class SPReadyHilo : ASPBaseFruitInput
    {
        /// <summary>
        /// Set while a double request is pending. It is cleared on error and reset on each entry.
        /// </summary>
        private bool _requesting;

        public override string StateName => "ReadyHilo";

        public SPReadyHilo(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            _requesting = false;
            PlayerStatus = EFruitPlayerStatus.Win;
            SetNewSelectableArray(RiskSectors.Append(CancelSector).ToArray());
            Select(0, true);
            ActiveSectors = SelectableSectors.ToList();
        }

        private void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // MoveScroll runs before the flag is checked, so the cursor still moves while a
            // request is pending. Only choices are blocked.
            if (MoveScroll(key, value) || value || _requesting) return;
            if (key == ECustomInputCode.ESC || (key == ECustomInputCode.Select && CurrentSector == CancelSector))
            {
                Collect();
            }
            else if (key == ECustomInputCode.Select && RiskSectors.Contains(CurrentSector))
            {
                // The choice is the offset from the first risk sector, so the first gives 0 and
                // the third gives 2.
                Risk(CurrentSector - RiskSectors[0]);
            }
        }

        private void Risk(int choice)
        {
            _requesting = true;
            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            DoubleClient
                .Request(new PDoubleGameRequest { Choice = choice }, place: PlayerIndex)
                .ObserveOnMainThread()
                .Subscribe(
                    res =>
                    {
                        // For a reply win of 200, Win becomes 200 and BalanceOffset becomes -200.
                        BalanceOffset = -(long)res.ResponseDouble.Win;
                        Win = (long)res.ResponseDouble.Win;
                        // A win of zero goes to LoseState.
                        Parent.Change(res.ResponseDouble.Win > 0 ? "RiskWin" : "LoseState");
                    },
                    err =>
                    {
                        _requesting = false;
                        Log.Error(err);
                        GoToError(err.Message, StateName);
                    });
        }

        private void Collect()
        {
            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            // Collecting zeroes both the offset and the win before returning to betting.
            BalanceOffset = 0;
            Win = 0;
            Parent.Change("Ready");
        }
    }
}
