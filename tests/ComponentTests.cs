using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using org.ElvoMex.Core.Settings;
using RocketGame.PilotCommon.Game.CommunityJackpot;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Sounds;
using TMPro;
using UnityEngine;
using ZalmeNo.Internal.Proto.Stellar;
using Xunit;

namespace Tests
{
    public class ComponentTests : EngineTest
    {
        [Fact]
        public void SoundManagerPlaysLoopsAndStopsNamedSounds()
        {
            var spin = new GameObject("round_spin").AddComponent<AudioSource>();
            var coins = new GameObject("coins").AddComponent<AudioSource>();
            // Each sound is looked up by its GameObject's name, which AddComponent copies onto the
            // AudioSource.
            Add<SoundManager>(new GameObject("sounds"), ("_sounds", new List<AudioSource> { spin, coins }));
            Frames(1);
            var events = Model.Instance.EventManager;

            events.Invoke("OnSoundManagerLoop", "round_spin");
            events.Invoke("OnSoundManagerPlay", "coins");
            // A name with no sound must be passed over without throwing and without touching the
            // other sources.
            events.Invoke("OnSoundManagerPlay", "missing");
            Assert.True(spin.isPlaying && spin.loop);
            Assert.True(coins.isPlaying && !coins.loop);
            events.Invoke("OnSoundManagerStop", "round_spin");
            Assert.False(spin.isPlaying);
        }

        [Fact]
        public void SeatBalanceShowsRealPlusOffsetAndHoldsWhileLocked()
        {
            var model = Model.Instance;
            model.Set("ValueFormat", "N0");
            model.Set("P2BalanceReal", 1500L);
            var changes = new List<(int, long)>();
            model.EventManager.Bind<int, long>("OnLocalBalanceChange", (seat, shown) => changes.Add((seat, shown)));
            var text = new GameObject("balance").AddComponent<TMP_Text>();
            Add<PlayerBalance>(text.gameObject, ("_index", 2), ("_text", text));
            Frames(1);
            Assert.Equal("1,500", text.text);

            // While the lock is set, neither the new real balance nor the offset changes the text.
            model.Set("P2UpdateBalanceLock", true);
            model.Set("P2BalanceReal", 1700L);
            model.Set("P2BalanceOffset", -300L);
            Assert.Equal("1,500", text.text);
            // The hard update shows the balance despite the lock: 1700 real plus -300 offset gives
            // 1,400.
            model.EventManager.Invoke("OnP2UpdateBalanceHard");
            Assert.Equal("1,400", text.text);
            model.Set("P2BalanceOffset", 0L);
            model.Set("P2UpdateBalanceLock", false);
            Assert.Equal("1,700", text.text);
            // Each shown value is raised once for seat 2, so the locked changes raised nothing.
            Assert.Equal(new[] { (2, 1500L), (2, 1400L), (2, 1700L) }, changes);
        }

        [Fact]
        public void GameLoggerWritesOneEntryPerChange()
        {
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(ClientGameLogger).Assembly), memory);
            var model = Model.Instance;
            Add<ClientGameLogger>(new GameObject("logger"));
            Frames(1);
            // Counts only messages that start with GAME_LOG, leaving other log lines out.
            int Entries() => memory.GetEvents().Count(e => e.RenderedMessage.StartsWith("GAME_LOG"));

            model.Set("AllServerBalances", new List<PBalance> { new PBalance { Place = 1, Value = 100 } });
            model.EventManager.Invoke("OnLocalBalanceChange", 1, 100L);
            Frames(3);
            Assert.Equal(1, Entries());

            // The same balances and the same local change a second time must not add an entry.
            model.Set("AllServerBalances", new List<PBalance> { new PBalance { Place = 1, Value = 100 } });
            model.EventManager.Invoke("OnLocalBalanceChange", 1, 100L);
            Frames(3);
            Assert.Equal(1, Entries());

            // A jackpot list change alone adds the second entry, which names the jackpot id and
            // its accumulated value.
            model.Set("Jackpots", new List<PEventJackpot> { new PEventJackpot { JackpotId = 3, Accumulate = 50 } });
            Frames(3);
            Assert.Equal(2, Entries());
            Assert.Contains("ID_3:V_50", memory.GetEvents().Last().RenderedMessage);
            // The appender is removed so that later tests do not log into this memory.
            log4net.LogManager.GetRepository(typeof(ClientGameLogger).Assembly).ResetConfiguration();
        }

        [Fact]
        public void IdleUfoShowsOncePerRoundAfterTheIntervalAboveTheCoefficient()
        {
            var model = Model.Instance;
            var shown = new List<long>();
            model.EventManager.Bind<long>("ShowIdleUfoAnimation", shown.Add);
            model.Set("BetArray", new[] { 5, 10 });
            GlobalModel.Set("PlayersCount", 3);
            GlobalModel.Set("IdleUfoLastTime", 0L);
            GlobalModel.Set("IdleUfoEnable", true);
            GlobalModel.Set("IdleUfoConfig", "1;2");
            Add<IdleUFOController>(new GameObject("ufo"));
            Frames(1);
            // Sets a fresh GameState each call; KfValue defaults to 1000 unless a test passes
            // another.
            void State(PEventGameState status, long time, long kf = 1000) =>
                model.Set("GameState", new MwGameState { Status = status, CurrentTime = time, KfValue = kf });

            State(PEventGameState.Play, 1000);
            // A Play state records its time as IdleUfoLastTime even when nothing is shown.
            Assert.Equal(1000L, GlobalModel.GetLong("IdleUfoLastTime"));
            State(PEventGameState.Bet, 1100);
            State(PEventGameState.Play, 2000);
            Assert.Empty(shown);

            GlobalModel.Set("IdleUfoConfig", "1;2;100;400;100");
            State(PEventGameState.Bet, 2100);
            State(PEventGameState.Play, 2200, 300);
            model.Set("PilotPlayerBets", new List<MwBet> { new MwBet { Status = MwBetStatus.Accept } });
            // An accepted bet in PilotPlayerBets keeps the animation back even though the config
            // now allows it.
            State(PEventGameState.Play, 2201, 500);
            Assert.Empty(shown);
            model.Set("PilotPlayerBets", new List<MwBet>());
            State(PEventGameState.Play, 2202, 500);
            State(PEventGameState.Play, 2400, 500);
            // The show at 2202 is the only one: the second Play state of the same round at 2400
            // adds nothing.
            Assert.InRange(Assert.Single(shown), 15, 30);
            // The stored time is that of the Play state that showed the animation.
            Assert.Equal(2202L, GlobalModel.GetLong("IdleUfoLastTime"));

            GlobalModel.Set("IdleUfoConfig", "1;2;100;400;0");
            State(PEventGameState.Lose, 2500);
            State(PEventGameState.Play, 2600);
            // With the last config value at 0, no new show follows the next round.
            Assert.Single(shown);

            var culture = CultureInfo.CurrentCulture;
            // The config is set while the current culture uses a comma as its decimal separator,
            // so the final range checks that the dotted values are still read.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            GlobalModel.Set("IdleUfoConfig", "1.5;2.5;100;400;100");
            CultureInfo.CurrentCulture = culture;
            State(PEventGameState.Lose, 2700);
            State(PEventGameState.Play, 2800);
            Assert.InRange(shown[1], 22, 37);
        }
    }
}
