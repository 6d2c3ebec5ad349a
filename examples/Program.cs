// The parts no scene of the game uses, run on the engine stand-in and the game server stand-in:
// each prints what it returns.
using System;
using System.Reactive.Linq;
using System.Threading;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Internal;
using RocketGame.PilotCommon.Game.CommunityJackpot;
using RocketGame.PilotCommon.UI;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools.CacheDeviceNames;
using SolreTec.Common.ToolsWebGL;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZalmeNo.Internal.Proto.Stellar;

namespace Examples
{
    public static class Program
    {
        /// <summary>
        /// Runs at most 500 frames of 0.02 s each, about 10 s of game time. It checks done before
        /// every frame, so it runs no frame if done is already true. Sleeping 20 ms keeps
        /// wall-clock time roughly in step with the frame time.
        /// </summary>
        private static void Frames(Func<bool> done, Action tick = null)
        {
            for (var i = 0; i < 500 && !done(); i++)
            {
                Engine.Frame(0.02f);
                // tick runs after the engine frame, so it sees that frame's updates.
                tick?.Invoke();
                Thread.Sleep(20);
            }
        }

        public static void Main()
        {
            // Drops the engine's own output so only the lines this program prints appear.
            Engine.Output = _ => { };
            Model.Instance = new DynamicModel();
            SceneManager.LoadScene("Example");
            Engine.Frame(0.02f);

            string visitorId = null;
            FingerprintService.Init().SelectMany(_ => FingerprintService.GetVisitorId()).Subscribe(id => visitorId = id);
            // If no id arrives within the 500 frames, visitorId stays null and prints as empty.
            Frames(() => visitorId != null);
            Console.WriteLine($"FingerprintService.GetVisitorId: {visitorId}");

            var server = new Stubs.GameServer.GameServer();
            server.Start();
            var client = new MainGameClient("example");
            client.Init(new TcpConfig { Port = server.Port }, log4net.LogManager.GetLogger("EXAMPLE"));
            var cache = new DeviceNamesCache();
            var updater = new DeviceNamesUpdater(cache, client, PModule.PGamesFruitSlot, Model.Instance);
            // The first lookup happens before the client or updater has had a frame.
            cache.GetName("cabinet-1", "3");
            Frames(() => cache.GetName("cabinet-1", "3") != null, () =>
            {
                // The client is ticked before the updater on every frame.
                client.DoUpdate(0.02f);
                updater.DoUpdate(0.02f);
            });
            Console.WriteLine($"DeviceNamesUpdater: cabinet-1/3 is \"{cache.GetName("cabinet-1", "3")}\"");
            // The client is disposed before the server stops.
            client.Dispose();
            server.Stop();

            Model.Instance.EventManager.Bind<long>("ShowIdleUfoAnimation", reward => Console.WriteLine($"IdleUFOController: ShowIdleUfoAnimation {reward}"));
            Model.Instance.Set("BetArray", new[] { 10, 20 });
            GlobalModel.Set("PlayersCount", 4);
            GlobalModel.Set("IdleUfoEnable", true);
            GlobalModel.Set("IdleUfoConfig", "1;2;60;400;100");
            new GameObject("ufo").AddComponent<IdleUFOController>();
            Engine.Frame(0.02f);
            // A Play, then a Bet 10 later, then a Play 90 after that. Each line shows
            // IdleUfoLastTime right after that state is set.
            foreach (var (status, time) in new[] { (PEventGameState.Play, 1000L), (PEventGameState.Bet, 1010L), (PEventGameState.Play, 1100L) })
            {
                Model.Instance.Set("GameState", new MwGameState { Status = status, CurrentTime = time, KfValue = 500 });
                Console.WriteLine($"IdleUFOController: {status} at {time}, IdleUfoLastTime = {GlobalModel.GetLong("IdleUfoLastTime")}");
            }

            var container = new GameObject("container").AddComponent<RectTransform>();
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 500);
            var scalable = new GameObject("scalable").AddComponent<RectTransform>();
            var title = new GameObject("title");
            // The object stays inactive while its fields are set and is activated only afterwards,
            // the way a loaded scene does it, so the sizer starts with them in place.
            title.SetActive(false);
            var text = title.AddComponent<TMP_Text>();
            var sizer = title.AddComponent<TextRectAutoSizer>();
            foreach (var (field, value) in new (string, object)[] { ("_text", text), ("_symbolSize", 30f), ("_containerRect", container), ("_scalableRect", scalable), ("_widthMaxRate", 0.8f) })
                Engine.Set(sizer, field, value);
            title.SetActive(true);
            foreach (var s in new[] { "FRUITS", "FRUIT SLOTS JACKPOT" })
            {
                sizer.SetText(s);
                Console.WriteLine($"TextRectAutoSizer.SetText(\"{s}\"): width {scalable.rect.width}");
            }
        }
    }
}
