/*
 * Builds the FruitSlots scene by hand. Each object is created inactive and given its components,
 * with their private serialized fields written by name through Engine.Set. Most objects are also
 * collected in Built. Only after the whole scene exists is every collected object switched on, so
 * no component starts before the fields it reads are set. Register maps the two scene names to
 * Build and DisconnectScene.Build, so SceneManager.LoadScene can create either one. Text lets the
 * host read any label by its object name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FruitSlots._SRC;
using FruitSlots._SRC.Core;
using FruitSlots._SRC.Field;
using FruitSlots._SRC.FSM_Fruit;
using FruitSlots._SRC.Player;
using FruitSlots.InternalFruit;
using org.ElvoMex.ToolsWebGL;
using RocketGame.PilotCommon.Blends;
using RocketGame.PilotCommon.Components;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Tools;
using SolreTec.Sounds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Where the game's client connects: read from the host's settings file.
    /// </summary>
    public class HostSettings
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; }
        public string Token { get; set; } = "";
        public int FramesPerSecond { get; set; } = 30;

        /// <summary>
        /// Reads the whole file as one JSON object. Properties missing from it keep the defaults
        /// above. No serializer options are passed, so names must match the property names in case.
        /// </summary>
        public static HostSettings Load(string path) =>
            JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path));
    }

    /// <summary>
    /// Builds the FruitSlots scene as the engine would load it: every object with its serialized
    /// fields set, then activated.
    /// </summary>
    public static class FruitSlotsScene
    {
        public const string Name = "FruitSlots";
        public const int Seats = 5;

        public static readonly string[] Sounds =
        {
            "countdown", "countdown_final", "btn_any", "round_spin", "lucky_win", "lucky_sparkle", "sum_appear", "coins", "balance_count",
        };

        /// <summary>
        /// Holds the objects to switch on at the end of Build. Objects made with active false
        /// (sector lights, win effects, seat marks) are never added, so they stay off until their
        /// owners switch them.
        /// </summary>
        private static readonly List<GameObject> Built = new List<GameObject>();

        public static void Register(HostSettings settings)
        {
            Engine.RegisterScene(Name, () => Build(settings));
            Engine.RegisterScene(DisconnectScene.Name, DisconnectScene.Build);
        }

        private static void Build(HostSettings settings)
        {
            // Cleared first, so a rebuild does not switch on objects left over from the previous
            // build.
            Built.Clear();
            Add<MainGameClientBehaviour>("GameClient", ("_host", settings.Host), ("_port", settings.Port), ("_token", settings.Token));
            Add<FruitSlotMain>("FruitSlotMain");
            Add<FruitGameClientRegister>("FruitGameClientRegister");
            // Each sound name gets its own AudioSource object named after it, listed in the order
            // of Sounds.
            Add<SoundManager>("Sounds", ("_sounds", Sounds.Select(s => Object<AudioSource>(s)).ToList()));
            // One looping music source is shared by BgSound and BgSoundWakeuper.
            var music = Object<AudioSource>("music");
            music.loop = true;
            Add<BgSound>("BgSound", ("_bgAudioSource", music));
            Add<BgSoundWakeuper>("BgSoundWakeuper", ("_bgAudioSource", music));
            Add<ClientGameLogger>("ClientGameLogger");
            Add<WebPlatformService>("WebPlatformService");
            Add<BetTooltip>("BetTooltip", ("betText", Object<TMP_Text>("BetText")));
            var logo = Object<Image>("DisableLogo");
            // This component goes on the existing DisableLogo object rather than on a new one. Its
            // fields give "logo_off" as the on sprite and "logo" as the off sprite.
            Add<ModelBoolSpriteBind>(logo.gameObject, ("_onSprite", new Sprite { name = "logo_off" }), ("_offSprite", new Sprite { name = "logo" }));

            // There are 24 sectors on a grid six wide with 100 units between them. For example,
            // sector 13 sits at (100, 200), since 13 % 6 = 1 and 13 / 6 = 2. Each sector has one
            // mark per seat, and seat p's mark sits at index p - 1.
            var sectors = Enumerable.Range(0, 24).Select(i =>
            {
                var sector = Add<ReelSector>($"Sector{i}", ("_light", Object($"Sector{i}Light", false)), ("_winEffect", Object($"Sector{i}Win", false)),
                    ("_playerMarks", Enumerable.Range(1, Seats).Select(p => Object($"Sector{i}P{p}", false)).ToArray()), ("_payText", Object<TMP_Text>($"Sector{i}Pay")));
                sector.transform.position = new Vector3(i % 6 * 100, i / 6 * 100, 0);
                return sector;
            }).ToArray();
            // The three stars are pooled in the Stars object, and the pool is handed to Reels.
            var stars = Enumerable.Range(0, 3).Select(i => Add<ReelsLuckyStar>($"Star{i}")).ToList();
            Add<Reels>("Reels", ("_stopThreshold", 5), ("_sectors", sectors), ("_stars", Add<ReelsLuckyStarPool>("Stars", ("_stars", stars))));

            for (var seat = 1; seat <= Seats; seat++)
            {
                // Eight sum objects per seat, with symbols 0 to 7. The seat number goes into each
                // object name, for example P2Sum5Text.
                var sums = Enumerable.Range(0, 8).Select(symbol =>
                    Add<FruitWinSectorSum>($"P{seat}Sum{symbol}", ("_scale", Blend($"P{seat}Sum{symbol}Scale")), ("_move", Blend($"P{seat}Sum{symbol}Move")),
                        ("_text", Object<TMP_Text>($"P{seat}Sum{symbol}Text")), ("_symbol", symbol))).ToList();
                // Seats count from 1, matching the P1 to P5 object names and each component's
                // _index.
                Add<FruitPlayer>($"P{seat}", ("_index", seat));
                Add<PlayerBalance>($"P{seat}Balance", ("_index", seat), ("_text", Object<TMP_Text>($"P{seat}BalanceText")));
                Add<FruitPlayerWin>($"P{seat}Win", ("_index", seat), ("_faderAnim", Blend($"P{seat}Fader")), ("_winSumAnim", AspectBlend($"P{seat}WinSumAnim")),
                    ("_winSum", Object<TMP_Text>($"P{seat}WinSum")), ("_sumSectorsData", sums), ("_coinsEffect", Object<ParticleSystem>($"P{seat}Coins")));
            }

            // This runs last, so every collected component starts with all the fields of the scene
            // already in place.
            foreach (var go in Built) go.SetActive(true);
        }

        public static TMP_Text Text(string name) => GameObject.Find(name)?.GetComponent<TMP_Text>();

        private static AxAnimBlendLocalPosDelay Blend(string name) =>
            Add<AxAnimBlendLocalPosDelay>(name, ("_pointEnd", new Vector3(0, 40, 0)), ("_time", 0.4f));

        private static AxAnimBlendLocalPosDelayAspectRatio AspectBlend(string name) =>
            Add<AxAnimBlendLocalPosDelayAspectRatio>(name, ("_controlEndPointByAspectRatio", true), ("_pointEndMin", new Vector3(0, 30, 0)),
                ("_pointEndMax", new Vector3(0, 60, 0)), ("_time", 0.4f));

        /// <summary>
        /// Every object starts inactive. The active flag only decides whether Build switches it on
        /// at the end.
        /// </summary>
        private static GameObject Object(string name, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (active) Built.Add(go);
            return go;
        }

        private static T Object<T>(string name) where T : Component, new() => Object(name).AddComponent<T>();

        private static T Add<T>(string name, params (string field, object value)[] fields) where T : Component, new() =>
            Add<T>(Object(name), fields);

        /// <summary>
        /// The fields are written right after AddComponent, while the object is still inactive.
        /// </summary>
        private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component, new()
        {
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields) Engine.Set(component, field, value);
            return component;
        }
    }
}
