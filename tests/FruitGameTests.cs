/*
 * Runs the whole FruitSlots game against a local game server. The tests press seat inputs and
 * follow the main and seat state names, model values, shown texts and the server's balances and
 * log. They cover start-up retries, betting limits, a round's sending of bets, wins and their
 * collection, double-up, balance offsets, connection loss and recovery, tooltips, reel sectors,
 * scene reload and the fruit client's error statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FruitSlots._SRC;
using FruitSlots._SRC.Data;
using FruitSlots.InternalFruit;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Internal.Proto;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZalmeNo.Internal.Proto.Stellar;
using Xunit;

namespace Tests
{
    public class FruitGameTests : GameTest
    {
        /// <summary>
        /// Lets the system pick an unused loopback port and releases it, so the game can be pointed
        /// at a port where nothing listens yet.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void StartAsksForInfoAgainAfterAFailureAndWaitsForLoadComplete()
        {
            var port = FreePort();
            // No server listens on the port yet, so the first info request fails and the main
            // state stays Init for the whole six seconds.
            LoadScene(port);
            Assert.False(Cursor.visible);
            Assert.False(Until(() => Main != "Init", 6));
            StartServer(port: port);
            // Once the server is up, the game asks again and gets the states and a bet cost of 10.
            Assert.True(Until(() => M.Get<PInstantFruitSlotStates>("States") != null && M.GetInt("BetCost") == 10));
            // A second of frames must not leave Init until OnLoadComplete is invoked.
            Frames(20, 0.05f);
            Assert.Equal("Init", Main);

            Settings.Fsm.Invoke("OnLoadComplete");
            Assert.True(Until(() => Main == "Ready"));
            Assert.Equal("N0", M.GetString("ValueFormat"));
            Assert.Equal("en", M.GetString("Language"));
            Assert.False(M.GetBool("DisableLogo", true));
            Assert.Equal("logo", GameObject.Find("DisableLogo").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void BettingRefusesOverTheBalanceClearsConfirmsAndWaitsForTheNextRound()
        {
            StartGame();
            // With a bet cost of 10, two cherry bets use the 20 balance, so the third press is
            // refused.
            M.Set("P1BalanceReal", 20L);
            Press(1, ECustomInputCode.Select, 2);
            Press(1, ECustomInputCode.Select);
            Assert.Equal("Error", Seat(1));
            Assert.Equal("Not enough balance", M.GetString("P1Error"));
            // The error state passes back to Ready by itself and keeps the two bets already
            // placed.
            Assert.True(Until(() => Seat(1) == "Ready", 3));
            Assert.Equal(2, M.Get<Dictionary<EFruitsType, int>>("P1PlayerBets")[EFruitsType.Cherry]);

            Press(1, ECustomInputCode.ScrollMoveUp);
            // Scrolling up and selecting clears every placed bet.
            Press(1, ECustomInputCode.Select);
            Assert.Empty(M.Get<Dictionary<EFruitsType, int>>("P1PlayerBets"));
            Press(1, ECustomInputCode.ScrollMoveDown);
            BetOrangeAndConfirm(1);
            Assert.Equal("BetReady", Seat(1));

            Assert.True(Until(() => Main == "PlayStart"));
            Press(2, ECustomInputCode.Select);
            Press(2, ECustomInputCode.ScrollMoveUp, 2);
            Press(2, ECustomInputCode.Select);
            // A bet placed after the round has started waits for the next round; ESC drops it
            // without keeping a confirmed bet.
            Assert.Equal("BetRoundNext", Seat(2));
            Press(2, ECustomInputCode.ESC);
            Assert.Equal("Ready", Seat(2));
            Assert.Null(M.Get<PInstantFruitSlotBet>("P2LocalConfirmedPlayerBet"));
        }

        [Fact]
        public void RoundSendsOnlyAffordableBetsAndReturnsToReady()
        {
            StartGame();
            // Seat 2's balance is zeroed as the round starts, after it confirmed its bet, so its
            // bet cannot be paid for.
            M.EventManager.Bind<EFruitGameStatus>("OnGameStatusChanged", s =>
            {
                if (s == EFruitGameStatus.PlayStart) M.Set("P2BalanceReal", 0L);
            });
            BetOrangeAndConfirm(1);
            BetOrangeAndConfirm(2);
            Assert.True(Until(() => Main == "WaitRound"));
            Assert.True(Until(() => Main == "PlayStart"));
            Assert.Equal("Play", Seat(1));
            Assert.True(Until(() => Main == "Win"));
            Assert.Equal("Ready", Seat(2));
            // The server never took seat 2's bet, while seat 1's balance changed.
            Assert.Equal(1000, Server.Balance(2));
            Assert.NotEqual(1000, Server.Balance(1));
            // Seat 1 ends in Ready or WinState, depending on the round's outcome.
            Assert.True(Until(() => Main == "Ready" && Seat(1) is "Ready" or "WinState"));
        }

        private void WinRound()
        {
            // Seed 91 gives a round in which seat 1's orange bet wins, as the next step waits for
            // WinState.
            StartGame(91);
            BetOrangeAndConfirm(1);
            Assert.True(Until(() => Seat(1) == "WinState"));
        }

        [Fact]
        public void WinIsShownAndHeldBackUntilCollected()
        {
            WinRound();
            Assert.Equal(30, M.GetLong("P1Win"));
            Assert.Equal("+30", Shown("P1WinSum"));
            Assert.True(Until(() => Shown("P1Sum1Text") == "30", 3));
            Assert.True(Until(() => GameObject.Find("P1Coins").GetComponent<ParticleSystem>().playCount == 1, 3));
            // While the win is held back the balance shows 1000 less the 10 bet.
            Assert.Equal("990", Shown("P1BalanceText"));

            Press(1, ECustomInputCode.ESC);
            Assert.Equal("Ready", Seat(1));
            // ESC collects the win: 990 plus 30 gives 1,020, both shown and on the server.
            Assert.Equal("1,020", Shown("P1BalanceText"));
            Assert.Equal(1020, Server.Balance(1));
        }

        [Fact]
        public void DoubleUpWinsThenLoses()
        {
            WinRound();
            // Select in WinState offers the double-up instead of collecting.
            Press(1, ECustomInputCode.Select);
            Assert.Equal("ReadyHilo", Seat(1));
            Press(1, ECustomInputCode.Select);
            Assert.True(Until(() => Seat(1) == "RiskWin", 3));
            // The first double-up wins, doubling 30 to 60.
            Assert.Equal(60, M.GetLong("DoubleWin"));
            Assert.Equal(60, M.GetLong("P1Win"));
            Assert.True(Until(() => Seat(1) == "ReadyHilo", 3));
            Press(1, ECustomInputCode.Select);
            Assert.True(Until(() => Seat(1) == "Ready", 3));
            Assert.Equal(EFruitPlayerStatus.Bet, M.Get("P1PlayerStatus", EFruitPlayerStatus.Unknown));
            Assert.Equal(0, M.GetLong("P1Win"));
            // The second double-up loses the 60, leaving 1000 less the 10 bet on the server and no
            // win.
            Assert.Equal(990, Server.Balance(1));
            Assert.True(Until(() => Shown("P1BalanceText") == "990", 3));
        }

        [Fact]
        public void BalanceShortfallBecomesAWinOffset()
        {
            StartGame();
            Assert.True(Until(() => M.GetInt("Ping", -1) >= 0 && M.Get<List<PBalance>>("AllServerBalances")?.Count == 5));
            M.Set("P1BalanceOffset", -100L);
            M.Set("P1Win", 100L);
            var handler = GlobalModelFields.MainGameClient.ClientHandler;
            // The balance reply goes straight to the client handler, without a server round trip.
            handler.ResponseHandle(new MwResponse { Balances = { new PBalance { Place = 1, Value = 50 } } });
            Assert.Equal(-50, M.GetLong("P1BalanceOffset"));
            Assert.Equal(50, M.GetLong("P1Win"));
            // A server balance of 50 against an offset of -100 and a win of 100 leaves an offset
            // of -50 and a win of 50.
            Assert.Equal(50, M.GetLong("P1BalanceReal"));
        }

        [Fact]
        public void ConnectionProblemIsReportedAndSilenceLeadsToDisconnectAndBack()
        {
            StartGame();
            var port = Server.Port;
            Assert.True(Until(() => M.Get<object>("LastSuccessResponseTime") != null));
            Server.Stop();
            Assert.True(Until(() => M.GetBool("ConnectionProblem"), 5));
            StartServer(port: port);
            // After the server returns, the game reports the problem to it, and the flag then
            // clears.
            Assert.True(Until(() => ServerLog.Contains("connection report: ConnectionProblem"), 6));
            Assert.True(Until(() => !M.GetBool("ConnectionProblem"), 3));

            Server.Stop();
            // The scene change replaces the model and FSM, so the old ones are held here to check
            // them afterwards.
            var model = M;
            var fsm = Settings.Fsm;
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Disconnect", 10));
            Assert.True(model.GetBool("DisconnectMetric"));
            StartServer(port: port);
            // Returning brings the FruitSlots scene back with a new FSM, which again waits for
            // OnLoadComplete.
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "FruitSlots" && Settings.Fsm != fsm && Main != null));
            Settings.Fsm.Invoke("OnLoadComplete");
            Assert.True(Until(() => Main == "Ready"));
            Assert.True(Until(() => ServerLog.ToArray().Any(l => l.StartsWith("connection report: Disconnect")), 5));
        }

        [Fact]
        public void ExpiredRepliesDoNotHoldOffTheDisconnect()
        {
            // This listener accepts connections but never answers, so every request can only
            // expire.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            LoadScene(((IPEndPoint)silent.LocalEndpoint).Port);
            // Even with expired replies coming back, the game still switches to the Disconnect
            // scene within twelve seconds.
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Disconnect", 12));
            silent.Stop();
        }

        [Fact]
        public void BetTooltipFollowsBetCostAndValueFormat()
        {
            StartGame();
            Assert.Equal("Bet 10", Shown("BetText"));
            M.Set("BetCost", 1500);
            // The cost is shown through ValueFormat: N0 gives 1,500 and 0 gives 1500.
            Assert.Equal("Bet 1,500", Shown("BetText"));
            M.Set("ValueFormat", "0");
            Assert.Equal("Bet 1500", Shown("BetText"));
        }

        [Fact]
        public void ReelsMarkBetsStopOnTheServersSectorsAndIdle()
        {
            StartGame(66);
            // The idle field lights at least four of the 24 sectors.
            Assert.True(Until(() => M.GetBool("FieldIdleActive"), 12));
            Assert.True(Until(() => Enumerable.Range(0, 24).Count(i => Active($"Sector{i}Light")) >= 4, 3));

            BetOrangeAndConfirm(1);
            // The orange bet lights seat 1's mark on these three sectors only.
            Assert.True(new[] { 6, 17, 18 }.All(i => Active($"Sector{i}P1")));
            Assert.False(Active("Sector0P1"));
            Assert.True(Until(() => Main == "Win"));
            Assert.Equal(new uint[] { 4, 15, 0, 5 }, M.Get<PInstantFruitSlotState>("State").Sectors);
            Assert.True(new[] { 19, 8, 23, 18 }.All(i => Active($"Sector{i}Win")));
            // Exactly four sectors light as wins, matching the four sectors in the server's state.
            Assert.Equal(4, Enumerable.Range(0, 24).Count(i => Active($"Sector{i}Win")));
        }

        [Fact]
        public void ReloadStateReloadsTheScene()
        {
            StartGame();
            var fsm = Settings.Fsm;
            GlobalModel.Set("NeedReload", true);
            // The flag brings a new FSM in Init on the same scene and is cleared.
            Assert.True(Until(() => Settings.Fsm != fsm && Main == "Init"));
            Assert.False(GlobalModel.GetBool("NeedReload"));
            Assert.Equal("FruitSlots", SceneManager.GetActiveScene().name);
            Settings.Fsm.Invoke("OnLoadComplete");
            Assert.True(Until(() => Main == "Ready"));
        }

        /// <summary>
        /// A state that keeps the name of each game event that reaches it.
        /// </summary>
        private class EventRecorder : AState
        {
            public readonly List<string> Events = new List<string>();
            public override string StateName => "Record";
            public EventRecorder() => Bind<PGameEvent>("OnGameEvent", e => Events.Add(e.Name));
        }

        [Fact]
        public void GameEventsReachEverySeatAndStateIdsFillTheActivatedList()
        {
            StartGame();
            var recorder = new EventRecorder();
            var fsm = new FSM();
            fsm.Add(recorder);
            fsm.Start("Record");
            // Adding the FSM to the playerfsms list makes broadcast events reach it as they reach
            // the seats.
            M.Get<List<FSM>>("playerfsms").Add(fsm);
            Server.Broadcast(new MwResponse { GameEvent = new PGameEvent { Name = "bonus" } });
            Assert.True(Until(() => recorder.Events.Count == 1, 3));

            foreach (var id in new ulong[] { 100, 101, 102, 103, 104 })
            {
                var states = new PInstantFruitSlotStates { CurrentState = new PInstantFruitSlotState { Id = id } };
                Server.Broadcast(new MwResponse { ResponseFruit = new PInstantFruitSlotGameResponse { States = states } });
            }
            Assert.True(Until(() => M.Get<List<ulong>>("StateActivatedList").Contains(104ul), 3));
            // Of the five broadcast ids, 100 is not in the list, which holds 101 to 104 in order.
            Assert.Equal(new ulong[] { 101, 102, 103, 104 }, M.Get<List<ulong>>("StateActivatedList"));
        }

        [Fact]
        public void FruitClientFailsOnErrorStatusesAndServesReconnectAndPin()
        {
            StartGame();
            var client = (FruitGameClient)GlobalModelFields.MainGameClient.ClientHandler;
            Exception error = null;
            // A bet on state id 999 is refused by the server.
            var bet = new PInstantFruitSlotGameRequest { PlaceBet = { new PInstantFruitSlotBet { PlaceId = 1, StateId = 999, Places = { new PInstantFruitSlotBetPlace { BetCount = 1 } } } } };
            client.Request(bet).Subscribe(_ => { }, e => error = e);
            Assert.True(Until(() => error != null, 3));
            Assert.Equal(PInstantFruitSlotsStatus.PInstantFruitSlotStatusBetRefused, ((GameTcpException<PInstantFruitSlotsStatus>)error).Status);

            error = null;
            client.Request(new PDoubleGameRequest(), place: 1).Subscribe(_ => { }, e => error = e);
            Assert.True(Until(() => error != null, 3));
            // Failures come back as GameTcpException typed by each game's own status enum; a
            // refused double-up leaves DoubleWin unset.
            Assert.Equal(PDoubleGameStatus.NothingToDouble, ((GameTcpException<PDoubleGameStatus>)error).Status);
            Assert.False(M.Get<object>("DoubleWin") != null);

            M.Set("BetCost", 1);
            MwResponse reconnect = null, pin = null;
            client.RequestReconnect().Subscribe(r => reconnect = r);
            client.RequestPin().Subscribe(r => pin = r);
            Assert.True(Until(() => reconnect != null && pin != null, 3));
            // The reconnect reply sets the bet cost back from 1 to 10, and the pin reply carries
            // the balances of all five seats.
            Assert.Equal(10, M.GetInt("BetCost"));
            Assert.Equal(5, pin.Balances.Count);
        }
    }
}
