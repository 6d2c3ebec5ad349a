/*
 * Shared base for the main fruit-slot states. Entering any of them writes that state's GameStatus
 * to the model, and the setter only stores and broadcasts it to all players when the value
 * differs. Subclasses share the fruit client and round State held in the model, and read confirmed
 * bets through GetPlayerBets.
 */
using FruitSlots._SRC.Data;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.Stellar;
using System.Collections.Generic;

namespace FruitSlots._SRC.FSM_Fruit {
    public abstract class ASGameBaseFruit : AMainState {
        public abstract EFruitGameStatus GameStatus { get; }

        protected ASGameBaseFruit() {
            // Registered in the base constructor, so it is added before any enter action that a
            // subclass constructor adds.
            AddEnter(SetStatus);
        }

        public IGameClientRequester<PInstantFruitSlotGameRequest> Client =>
            Model.Get<IGameClientRequester<PInstantFruitSlotGameRequest>>("FruitGameClient");

        public PInstantFruitSlotState State {
            get => Model.Get<PInstantFruitSlotState>("State");
            set => Model.Set("State", value);
        }

        public EFruitGameStatus GameStatusModel {
            get => Model.Get<EFruitGameStatus>("GameStatus", EFruitGameStatus.Unknown);
            set {
                // Equal values return early, so moving between Ready and WaitRound, which both
                // report Bet, sends no OnGameStatusChanged.
                if (GameStatusModel == value) {
                    return;
                }

                Model.Set("GameStatus", value);
                InvokeAllPlayers("OnGameStatusChanged", value);
            }
        }

        protected int MaxPlayers => Model.GetInt("MaxPlayerCount", 5);

        protected void SetStatus() {
            GameStatusModel = GameStatus;
        }

        public List<PInstantFruitSlotBet> GetPlayerBets() {
            var res = new List<PInstantFruitSlotBet>();
            // Slots run from 1 to MaxPlayers (5 unless the model holds another value), and slots
            // with no confirmed bet are skipped, so an empty list means nobody has bet.
            for (var id = 1; id <= MaxPlayers; id++) {
                var bet = Model.Get<PInstantFruitSlotBet>($"P{id}LocalConfirmedPlayerBet");
                if (bet != null) {
                    res.Add(bet);
                }
            }

            return res;
        }
    }
}
