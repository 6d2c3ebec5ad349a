/*
 * Runs the game from a console. Main loads the settings, sets up logging, and registers and loads
 * the FruitSlots scene. It then loops, running one frame whenever no typed line is waiting. A
 * background thread feeds console lines into a blocking collection. "quit" or the end of input
 * ends the program, "wait N" runs N seconds of frames, and "<seat> <button>" presses a seat's
 * button through Press. Run paces frames against the shared stopwatch and invokes "OnLoadComplete"
 * once on each new main FSM that has entered a state. After every frame, PrintStatus prints a
 * line.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FruitSlots._SRC;
using FruitSlots._SRC.Data;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using SolreTec.Common.Device;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZalmeNo.Internal.Proto.Stellar;

namespace Host
{
    /// <summary>
    /// Plays the engine's part: loads the FruitSlots scene, raises "OnLoadComplete" once its main
    /// FSM runs, runs frames at a steady rate, turns typed lines into the seats' buttons and
    /// prints what a player would see.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The keys are lowercase because each typed line is lowercased before lookup.
        /// </summary>
        private static readonly Dictionary<string, ECustomInputCode> Buttons = new Dictionary<string, ECustomInputCode>
        {
            { "up", ECustomInputCode.ScrollMoveUp }, { "down", ECustomInputCode.ScrollMoveDown },
            { "select", ECustomInputCode.Select }, { "esc", ECustomInputCode.ESC },
        };

        /// <summary>
        /// One clock serves both the frame pacing in Run and the timestamps of the status lines.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static float _frameTime;
        /// <summary>
        /// Remembers which FSM has already received "OnLoadComplete". A reloaded scene with a new
        /// FSM gets it again, while the same FSM never gets it twice.
        /// </summary>
        private static object _loadedFsm;
        private static string _lastStatus;
        /// <summary>
        /// A status line that has not changed is printed again only after this time passes.
        /// </summary>
        private static double _nextStatusAt;

        public static int Main(string[] args)
        {
            // Uses the first argument, or else settings.json next to the executable.
            var settings = HostSettings.Load(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json"));
            // For example, 30 frames per second gives a step of 1/30 ≈ 0.0333 s.
            _frameTime = 1f / settings.FramesPerSecond;
            var layout = new PatternLayout("%level %logger: %message%newline");
            layout.ActivateOptions();
            var console = new ConsoleAppender { Layout = layout, Threshold = Level.Info };
            console.ActivateOptions();
            // A console appender at Info level is attached to the repository of the game's
            // assembly. The game's loggers print lines such as "INFO logger: message".
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(FruitSlots._SRC.Settings).Assembly), console);

            FruitSlotsScene.Register(settings);
            SceneManager.LoadScene(FruitSlotsScene.Name);

            var lines = new BlockingCollection<string>();
            // The thread is marked background so it does not keep the process alive.
            // CompleteAdding at the end of input lets IsCompleted turn true once every line has
            // been taken.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (true)
            {
                // TryTake does not block. With no line waiting, one frame runs instead.
                if (!lines.TryTake(out var line))
                {
                    if (lines.IsCompleted) return 0;
                    Run(_frameTime);
                    continue;
                }
                // For example, "  2 Select " becomes ["2", "select"].
                var words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") return 0;
                // The invariant culture makes "1.5" parse the same under any locale.
                if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                {
                    Run(seconds);
                }
                else if (words.Length == 2 && int.TryParse(words[0], out var seat) && seat >= 1 && seat <= FruitSlotsScene.Seats && Buttons.TryGetValue(words[1], out var key))
                {
                    // This branch requires exactly two words, a seat from 1 to 5 and a known
                    // button word. Anything else falls through to the usage line.
                    Press(seat, key);
                }
                else
                {
                    Console.WriteLine("? <seat 1-5> up|down|select|esc, wait <seconds>, quit");
                }
            }
        }

        /// <summary>
        /// A button is held a tenth of a second, and the next one comes a quarter second later.
        /// </summary>
        private static void Press(int seat, ECustomInputCode key)
        {
            // This is a press then a release of the same key. Each press takes at least 0.35 s of
            // frames. If no model exists yet, the events are skipped but the frames still run.
            Settings.Model?.EventManager.Invoke($"OnP{seat}DeviceEvent", key, true);
            Run(0.1f);
            Settings.Model?.EventManager.Invoke($"OnP{seat}DeviceEvent", key, false);
            Run(0.25f);
        }

        private static void Run(float seconds)
        {
            // The end time is fixed before the first frame. The do-while runs at least one frame
            // even for zero or negative seconds, which is how the main loop steps a single frame.
            var end = Clock.Elapsed.TotalSeconds + seconds;
            do
            {
                // The deadline is taken before the frame, so the frame's own work counts against
                // the step. A slow frame simply skips the sleep, and frames missed this way are
                // not run later.
                var next = Clock.Elapsed.TotalSeconds + _frameTime;
                Engine.Frame(_frameTime);
                // Requiring Current waits until the FSM has entered a state before it is told the
                // load is complete.
                if (Settings.Fsm != null && Settings.Fsm != _loadedFsm && Settings.Fsm.Current != null)
                {
                    _loadedFsm = Settings.Fsm;
                    Settings.Fsm.Invoke("OnLoadComplete");
                }
                PrintStatus();
                var wait = next - Clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            } while (Clock.Elapsed.TotalSeconds < end);
        }

        private static void PrintStatus()
        {
            var model = Settings.Model;
            // The Disconnect scene is reported even when no model or FSM exists.
            var disconnected = SceneManager.GetActiveScene().name == DisconnectScene.Name;
            if (!disconnected && (model == null || Settings.Fsm?.Current == null)) return;
            var status = disconnected ? DisconnectScene.Name : $"{Settings.Fsm.Current.StateName}/{model.Get("GameStatus", EFruitGameStatus.Unknown)}";
            var now = Clock.Elapsed.TotalSeconds;
            // An unchanged status is printed at most once a second, while a changed one prints at
            // once.
            if (status == _lastStatus && now < _nextStatusAt) return;
            _lastStatus = status;
            _nextStatusAt = now + 1;
            Console.WriteLine(disconnected ? $"[{now,6:0.0}s] in the Disconnect scene, waiting for the server" : StatusLine(status));
        }

        private static string StatusLine(string status)
        {
            var model = Settings.Model;
            var state = model.Get<PInstantFruitSlotState>("State");
            var round = model.Get("GameStatus", EFruitGameStatus.Unknown);
            // The "is" pattern binds tighter than "&&". The stop sectors therefore appear only
            // when a state exists and the round is in PlayStop or Win.
            var stop = state != null && round is EFruitGameStatus.PlayStop or EFruitGameStatus.Win ? string.Join(",", state.Sectors) : "-";
            var seats = Enumerable.Range(1, FruitSlotsScene.Seats).Select(i =>
            {
                var bets = model.Get<Dictionary<EFruitsType, int>>($"P{i}PlayerBets");
                // For example, two Cherry bets and one Bell bet print as "Cherryx2,Bellx1".
                var betText = bets == null || bets.Count == 0 ? "-" : string.Join(",", bets.Select(b => $"{b.Key}x{b.Value}"));
                var error = model.GetBool($"P{i}ErrorVisible") ? $" ERROR {model.GetString($"P{i}Error")}" : "";
                // The balance is read from the seat's label text rather than from the model, so it
                // shows what the screen shows.
                return $"P{i} {model.Get($"P{i}PlayerStatus", EFruitPlayerStatus.Unknown)}{error} bal {FruitSlotsScene.Text($"P{i}BalanceText")?.text} " +
                       $"bets {betText} win {model.GetLong($"P{i}Win")} cur {Cursor(model.GetInt($"P{i}SelectSector"))}";
            });
            return $"[{Clock.Elapsed.TotalSeconds,6:0.0}s] {status} timer {model.GetInt("RoundTimerTime")} stop {stop} | {string.Join(" | ", seats)}";
        }

        /// <summary>
        /// Sectors 1 to 8 map to the fruit at index sector - 1, so 3 gives Banana. 111 to 115 give
        /// risk1 to risk5, and any unknown value gives "-".
        /// </summary>
        private static string Cursor(int sector) => sector switch
        {
            >= 1 and <= 8 => ((EFruitsType)(sector - 1)).ToString(),
            101 => "confirm",
            102 => "clear",
            >= 111 and <= 115 => $"risk{sector - 110}",
            120 => "cancel",
            _ => "-",
        };
    }
}
