/*
 * Waits after the player has committed a bet, with the bet already copied into
 * PlayerLocalConfirmedBet. On entry the bet sectors and the cancel sector are lit, the cancel slot
 * is selected and the player is marked ready. The state moves to "Play" when the game reaches
 * PlayStart or PlayStop. An ESC release withdraws the local bet and returns to "Ready".
 */
using System.Linq;
using FruitSlots._SRC.Core;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.Device;
using SolreTec.Common.Models;
using SolreTec.Common.Utils;
using ZalmeNo.Internal.Proto.Stellar;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPBetReadyFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "BetReady";
     
        public SPBetReadyFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(PerformEnter);
            AddExit(ExitThis);
            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void PerformEnter()
        {
            ConfirmLocalBet();

            PlayerStatus = EFruitPlayerStatus.Wait;
            SelectSector = CancelSector;
            // The Union already adds CancelSector, so the next call only refreshes the
            // ActiveSectors key.
            ActiveSectors = PlayerBets.Select(p => GetSectorFromFruitType(p.Key)).Union(new []{CancelSector}).ToList();
            ChangeSectorActive(CancelSector, true);
            Model.Set(this.Field("ShowWaitPlate"), true);
            Model.Set(this.Field("PlayerIsReady"), true);
        }
        
        private void ExitThis()
        {
            // Turns the cancel slot off in whichever state comes next.
            ChangeSectorActive(CancelSector, false);
        }

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            if (state is EFruitGameStatus.PlayStart or EFruitGameStatus.PlayStop) Parent.Change("Play");
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Reacts only when ESC is released.
            if (value || key != ECustomInputCode.ESC) return;
            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            PlayerLocalConfirmedBet = null;
            Parent.Change("Ready");
        }

        private void ConfirmLocalBet()
        {
            // Builds one place per PlayerBets entry, with BetCount from the value and a zero-based
            // symbol. Example: Orange is sector 2, which gives Symbol 1, and Bar gives 7.
            PlayerLocalConfirmedBet = new PInstantFruitSlotBet()
            {
                PlaceId = (uint)PlayerIndex,
            };

            var bets = PlayerBets.Select(kv => new PInstantFruitSlotBetPlace()
            {
                BetCount = (uint)kv.Value,
                Symbol = GetSectorFromFruitType(kv.Key) - 1
            }).ToArray();

            
            PlayerLocalConfirmedBet.Places.AddRange(bets);
        }
    }
}
