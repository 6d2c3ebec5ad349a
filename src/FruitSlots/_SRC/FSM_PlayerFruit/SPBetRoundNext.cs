/*
 * Holds a player who is waiting for the next betting round, showing the same wait plate and lit
 * sectors as BetReady but with PlayerIsReady false. When the game status becomes Bet, the player
 * moves to "BetReady", whose entry confirms the bet. An ESC release drops the local bet and goes
 * to "Ready".
 */
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using SolreTec.Common.Models;
using SolreTec.Common.Utils;
using ZalmeNo.Internal.Proto;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class SPBetRoundNext : AStatePlayerBaseFruit
    {
        public override string StateName => "BetRoundNext";

        public SPBetRoundNext(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            PlayerStatus = EFruitPlayerStatus.Wait;
            SelectSector = CancelSector;
            ActiveSectors = PlayerBets.Select(p => GetSectorFromFruitType(p.Key)).Union(new[] { CancelSector }).ToList();
            ChangeSectorActive(CancelSector, true);
            Model.Set(this.Field("ShowWaitPlate"), true);
            // This differs from BetReady: the player is shown as not yet ready.
            Model.Set(this.Field("PlayerIsReady"), false);
        }
        
        private void ExitThis()
        {
            ChangeSectorActive(CancelSector, false);
        }

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            // BetReady's entry copies PlayerBets into the confirmed bet.
            if (state == EFruitGameStatus.Bet) Parent.Change("BetReady");
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            if (value || key != ECustomInputCode.ESC) return;
            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            PlayerLocalConfirmedBet = null;
            Parent.Change("Ready");
        }
    }
}
