/*
 * The seat's betting state. On entry it marks the seat as betting and keeps any bets left from
 * earlier rounds. It opens every game sector to the cursor, returns the cursor to where it stood
 * when the state was last left, and lights the sectors already holding bets. Input acts only when
 * Select is released, after MoveScroll has had the chance to take scroll keys. Confirm moves to
 * "BetReady" in the Bet stage and to "BetRoundNext" otherwise. Clear empties the bets and raises
 * "OnBetsClear", and a fruit sector adds one bet unit through AddBet.
 */
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using SolreTec.Common.Models;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// Betting: the cursor runs over the fruits and the two game buttons. Select on a fruit adds
    /// a bet the real balance covers, 101 confirms the bets and 102 clears them. Bets stay for
    /// the next round.
    /// </summary>
    public class SPReadyFruit : ASPBaseFruitInput
    {
        private const int ConfirmSector = 101;
        private const int ClearSector = 102;

        public override string StateName => "Ready";

        public SPReadyFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            PlayerStatus = EFruitPlayerStatus.Bet;
            PlayerBets ??= new Dictionary<EFruitsType, int>();
            Model.Set(this.Field("ShowWaitPlate"), false);
            Model.Set(this.Field("PlayerIsReady"), false);
            SetNewSelectableArray(AllGameSectors);
            SelectBySector(LastSelectSectorCache, 0, true);
            ActiveSectors = PlayerBets.Where(p => p.Value > 0).Select(p => GetSectorFromFruitType(p.Key)).ToList();
        }

        private void ExitThis()
        {
            // The cursor is cached here so the next entry can put it back.
            LastSelectSectorCache = CurrentSector;
        }

        private void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Returns when MoveScroll took the key, on a press (value true), or for any key but
            // Select. Selection therefore acts on release.
            if (MoveScroll(key, value) || value || key != ECustomInputCode.Select) return;

            if (CurrentSector == ConfirmSector)
            {
                // Confirming with no bets does nothing and plays no sound.
                if (PlayerBets.Count == 0) return;
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                Parent.Change(GameStatus == EFruitGameStatus.Bet ? "BetReady" : "BetRoundNext");
            }
            else if (CurrentSector == ClearSector)
            {
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                PlayerBets = new Dictionary<EFruitsType, int>();
                ActiveSectors = new List<int>();
                Model.EventManager.Invoke("OnBetsClear", PlayerIndex);
            }
            else if (BetSectors.Contains(CurrentSector))
            {
                AddBet(CurrentSector);
            }
        }

        private void AddBet(int sector)
        {
            // The check covers every unit placed plus the new one. For example, with BetCost 10
            // and 3 units placed, BalanceReal must be at least 40, or the balance error follows
            // and the bets stay unchanged.
            if (BalanceReal < (PlayerBets.Values.Sum() + 1L) * BetCost)
            {
                GoToBalanceError();
                return;
            }
            var fruit = GetFruitTypeFromSector(sector);
            // For a fruit with no bet yet, count stays 0, so the first bet stores 1.
            PlayerBets.TryGetValue(fruit, out var count);
            PlayerBets[fruit] = count + 1;
            // The dictionary is changed in place, so the field is refreshed to publish the change.
            Model.Refresh(this.Field("PlayerBets"));
            SetActiveToSelected(sector);
            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            Model.EventManager.Invoke("OnBetsChanged", PlayerIndex, fruit, count + 1);
        }
    }
}
