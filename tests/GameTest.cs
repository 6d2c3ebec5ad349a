using System.Collections.Generic;
using System.Threading;
using FruitSlots._SRC;
using Host;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;
using Stubs.GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>
    /// The FruitSlots scene built by the host's own builder, played with the engine stand-in's frames
    /// against the server stand-in on a free loopback port. The engine runs five times faster than
    /// the wall clock.
    /// </summary>
    public abstract class GameTest : EngineTest
    {
        protected GameServer Server;
        protected readonly List<string> ServerLog = new List<string>();

        protected static DynamicModel M => Settings.Model;
        protected static string Main => Settings.Fsm?.Current?.StateName;
        protected static string Seat(int seat) => M.Get<List<FSM>>("playerfsms")[seat - 1].Current.StateName;
        protected static bool Active(string name) => GameObject.Find(name) != null;
        protected static string Shown(string name) => FruitSlotsScene.Text(name)?.text;

        protected static bool Until(System.Func<bool> done, float seconds = 10) => RunUntil(done, seconds, 0.05f, 10);

        protected void StartServer(int seed = 1, int port = 0)
        {
            Server = new GameServer(seed) { Log = s => { lock (ServerLog) ServerLog.Add(s); } };
            Server.Start(port);
        }

        protected void StartGame(int seed = 1, bool loadComplete = true)
        {
            StartServer(seed);
            LoadScene(Server.Port);
            if (!loadComplete) return;
            Settings.Fsm.Invoke("OnLoadComplete");
            Until(() => Main == "Ready" && Seat(5) == "Ready");
        }

        protected static void LoadScene(int port)
        {
            FruitSlotsScene.Register(new HostSettings { Port = port, Token = "test" });
            SceneManager.LoadScene(FruitSlotsScene.Name);
            Until(() => Main != null);
        }

        /// <summary>
        /// Press and release; a scroll waits out the seat's 200 ms between scrolls first.
        /// </summary>
        protected static void Press(int seat, ECustomInputCode key, int times = 1)
        {
            for (var i = 0; i < times; i++)
            {
                if (key is ECustomInputCode.ScrollMoveUp or ECustomInputCode.ScrollMoveDown) Thread.Sleep(210);
                M.EventManager.Invoke($"OnP{seat}DeviceEvent", key, true);
                Frames(1, 0.05f);
                M.EventManager.Invoke($"OnP{seat}DeviceEvent", key, false);
                Frames(1, 0.05f);
            }
        }

        /// <summary>
        /// From the cursor's start on Cherry: one bet on Orange, confirmed.
        /// </summary>
        protected static void BetOrangeAndConfirm(int seat)
        {
            Press(seat, ECustomInputCode.ScrollMoveDown);
            Press(seat, ECustomInputCode.Select);
            Press(seat, ECustomInputCode.ScrollMoveUp, 3);
            Press(seat, ECustomInputCode.Select);
        }

        public override void Dispose()
        {
            base.Dispose();
            Server?.Stop();
        }
    }
}
