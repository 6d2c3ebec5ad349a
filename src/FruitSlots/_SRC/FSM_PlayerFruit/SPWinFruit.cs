/*
 * The seat's win display state. On entry it marks the seat as winning, takes Win from the round's
 * total win and raises "WinShow" with the seat's bet state. Releasing Select stops the show at
 * once and goes to ReadyHilo. Releasing ESC or reaching the CollectTime action collects the win:
 * "WinStop" is raised, the offset and win are zeroed, and the seat returns to Ready.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// Shows the seat's win of the round. Select goes to the double-up; ESC or a few seconds
    /// collect the win and return to Ready.
    /// </summary>
    public class SPWinFruit : AStatePlayerBaseFruit
    {
        private const float CollectTime = 5f;

        public override string StateName => "WinState";

        public SPWinFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            // Collect is added as a one-off action with CollectTime, 5 seconds, as its time.
            AddOne(Collect, CollectTime);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            PlayerStatus = EFruitPlayerStatus.Win;
            Win = (long)PlayerStateBet.TotalWin;
            Model.EventManager.Invoke(Event("WinShow"), PlayerStateBet);
        }

        private void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Presses are ignored, so the buttons act on release.
            if (value) return;
            if (key == ECustomInputCode.Select)
            {
                Model.EventManager.Invoke(Event("WinHardStop"));
                Parent.Change("ReadyHilo");
            }
            else if (key == ECustomInputCode.ESC)
            {
                Collect();
            }
        }

        private void Collect()
        {
            Model.EventManager.Invoke(Event("WinStop"));
            BalanceOffset = 0;
            Win = 0;
            Parent.Change("Ready");
        }
    }
}
