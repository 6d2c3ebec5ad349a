/*
 * Base for a player's fruit-slot states, with per-player values kept in the DynamicModel under
 * keys built with this.Field rather than in class fields. Sector numbers link UI slots to game
 * meaning: 1–8 are the fruit bets, 101–102 the game buttons, 111–115 the risk slots and 120 the
 * cancel slot. Each state refreshes the player's active flag every 0.5 and on every input, and
 * trims Win when an OnWinOffset event arrives. Errors go through GoToError, which records the
 * return state and then switches to the "Error" state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.Core;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Models;
using SolreTec.Common.SingleGames;
using SolreTec.Common.Utils;
using SolreTec.GameStats;
using ZalmeNo.Internal.Proto;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public abstract class AStatePlayerBaseFruit : AStatePlayerBase
    {
        protected AStatePlayerBaseFruit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            // Keeps PlayerActiveStatus current even when no input arrives.
            AddLoop(UpdateActivePlayer, 0.5f);
            Bind<long>("OnWinOffset", OnWinOffset);
        }

        private PInstantFruitSlotState State =>
            Model.Get<PInstantFruitSlotState>("State");

        protected static readonly int[] BetSectors = { 1, 2, 3, 4, 5, 6, 7, 8 };
        protected static readonly int[] AllGameSectors = { 1, 2, 3, 4, 5, 6, 7, 8, 101, 102 };
        protected static readonly int[] RiskSectors = { 111, 112, 113, 114, 115 };
        
        protected static readonly int[] GameButtonsSectors = { 101, 102 };
        protected static readonly int CancelSector = 120;
        
        protected EFruitGameStatus GameStatus => Model.Get("GameStatus", EFruitGameStatus.Unknown);
        protected int BetCost => Model.GetInt("BetCost", 1);

        protected IGameClientRequester<PInstantFruitSlotGameRequest> FruitClient =>
            Model.Get<IGameClientRequester<PInstantFruitSlotGameRequest>>("FruitGameClient");

        protected IGameClientRequester<PDoubleGameRequest> DoubleClient =>
            Model.Get<IGameClientRequester<PDoubleGameRequest>>("DoubleGameClient");


        protected int SelectSector
        {
            get => Model.GetInt(this.Field("SelectSector"));
            set => Model.Set(this.Field("SelectSector"), value);
        }

        protected int LastSelectSectorCache
        {
            get => Model.GetInt(this.Field("LastSelectSector"));
            set => Model.Set(this.Field("LastSelectSector"), value);
        }

        protected List<int> ActiveSectors
        {
            get => Model.GetList<int>(this.Field("ActiveSectors"), new List<int>());
            set => Model.Set(this.Field("ActiveSectors"), value);
        }

        protected Dictionary<EFruitsType, int> PlayerBets
        {
            get => Model.Get<Dictionary<EFruitsType, int>>(this.Field("PlayerBets"));
            set => Model.Set(this.Field("PlayerBets"), value);
        }

        public EFruitPlayerStatus PlayerStatus
        {
            get => Model.Get(this.Field("PlayerStatus"), EFruitPlayerStatus.Unknown);
            set => Model.Set(this.Field("PlayerStatus"), value);
        }
        
        protected long Win
        {
            get => Model.GetLong(this.Field("Win"));
            set => Model.Set(this.Field("Win"), value);
        }

        protected PInstantFruitSlotBet PlayerStateBet
        {
            get
            {
                // Returns this player's bet in the server State, found by PlaceId equal to the
                // player index. It is null when there is no State, no bets or no match.
                if (State is { Bets: { Count: > 0 } })
                {
                    return State.Bets.FirstOrDefault(bet => bet.PlaceId == (ulong)PlayerIndex);
                }

                return null;
            }
        }

        protected PInstantFruitSlotBet PlayerLocalConfirmedBet
        {
            get => Model.Get<PInstantFruitSlotBet>(this.Field("LocalConfirmedPlayerBet"));
            set => Model.Set(this.Field("LocalConfirmedPlayerBet"), value);
        }

        protected void OnWinOffset(long offset)
        {
            // Any part of Win that is not a whole multiple of BetCost is also taken off. Example:
            // Win 25, BetCost 10, offset 10 gives an offset of 15 and a Win of 10.
            if (Win % BetCost != 0)
                offset += Win % BetCost;
            // Win never drops below 0. Listeners and AfterOnWinOffset get the new Win and the
            // adjusted offset.
            Win = Math.Max(0, Win - offset);
            Model.EventManager.Invoke(Event("WinBetChanged"), Win);
            AfterOnWinOffset(offset);
        }

        protected void UpdateActivePlayer()
        {
            // The player counts as active when input came within the last 20 seconds and
            // BalanceReal divided by BetCost is above zero.
            Model.Set(this.Field("PlayerActiveStatus"), (DateTime.Now.Subtract(LastInputTime).TotalSeconds < 20) && (BalanceReal/BetCost > 0));
        }

        protected virtual void AfterOnWinOffset(long offset)
        {
        }

        protected void GoToBalanceError(string nextState = "Ready")
        {
            GoToError("app.error.balance".Text(), nextState);
        }

        protected void GoToError(string errorMsg, string backState = "Ready")
        {
            // Both values are set before the change so that the Error state can read them on
            // entry.
            Model.Set(this.Field("NextErrorState"), backState);
            Model.Set(this.Field("Error"), errorMsg);
            Parent.Change("Error");
        }

        protected EFruitsType GetFruitTypeFromSector(int sector)
        {
            // Sectors 1–8 map to fruits in order. Any other sector falls back to Cherry.
            return sector switch
            {
                1 => EFruitsType.Cherry,
                2 => EFruitsType.Orange,
                3 => EFruitsType.Banana,
                4 => EFruitsType.Bell,
                5 => EFruitsType.Watermelon,
                6 => EFruitsType.Grapes,
                7 => EFruitsType.Triple,
                8 => EFruitsType.Bar,
                _ => EFruitsType.Cherry
            };
        }

        protected int GetSectorFromFruitType(EFruitsType fruit)
        {
            // This is the inverse of GetFruitTypeFromSector, and unlisted fruits give 0. The bet
            // code subtracts 1 to get zero-based symbols.
            return fruit switch
            {
                EFruitsType.Cherry => 1,
                EFruitsType.Orange => 2,
                EFruitsType.Banana => 3,
                EFruitsType.Bell => 4,
                EFruitsType.Watermelon => 5,
                EFruitsType.Grapes => 6,
                EFruitsType.Triple => 7,
                EFruitsType.Bar => 8,
                _ => 0
            };
        }

        protected void ChangeSectorActive(int sector, bool active)
        {
            if (active)
            {
                // Adding an active sector never creates a duplicate. Removing one that is absent
                // changes nothing.
                if (!ActiveSectors.Contains(sector)) ActiveSectors.Add(sector);
            }
            else
            {
                ActiveSectors.Remove(sector);
            }

            // Refresh is needed because the in-place edit does not go through the ActiveSectors
            // setter.
            Model.Refresh(this.Field("ActiveSectors"));
        }
        
        protected override void CheckLastInput(ECustomInputCode key, bool value)
        {
            base.CheckLastInput(key, value);
            // Updates the active flag at once on input, without waiting for the 0.5 loop.
            UpdateActivePlayer();
        }
    }
}
