using System;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.ToolsWebGL;
using RocketGame.PilotCommon.Blends;
using RocketGame.PilotCommon.Components;
using RocketGame.PilotCommon.UI;
using SolreTec.Common.Tools;
using SolreTec.Common.ToolsWebGL;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ToolsTests : EngineTest
    {
        [Fact]
        public void WebPlatformServiceReportsThisMachineAsDesktopAndAPhoneBrowserAsMobile()
        {
            // IsMobile starts true so the later false read shows the service's detection overwrote
            // it.
            GlobalModel.Set("IsMobile", true);
            var first = new GameObject("Platform").AddComponent<WebPlatformService>();
            var second = new GameObject("Platform copy").AddComponent<WebPlatformService>();
            Frames(1);

            Assert.Same(first, WebPlatformService.Instance);
            // Unity's bool conversion of a destroyed object is false, so this expects the
            // duplicate to be removed while the first becomes Instance.
            Assert.False(second);
            Assert.False(GlobalModel.GetBool("IsMobile", true));
            Assert.True(first.IsPC());
            Assert.Equal("Desktop", first.GetMobileType());
            Assert.False(WebPlatformService.IsPlatformPWA());
            Assert.Equal(new Vector2Int(1920, 1080), first.GetScreenSize());
            // 1920 / 1080 is about 1.778.
            Assert.Equal(1920f / 1080, first.GetAspectRatio());

            // The platform is saved, switched to a mobile WebGL player for one DetectPlatform
            // call, then restored. isMobilePlatform is reset to false rather than to a saved
            // value.
            var platform = Application.platform;
            Application.platform = RuntimePlatform.WebGLPlayer;
            Application.isMobilePlatform = true;
            first.DetectPlatform();
            Assert.True(GlobalModel.GetBool("IsMobile"));
            Application.platform = platform;
            Application.isMobilePlatform = false;
        }

        [Fact]
        public void FingerprintAnswersThisMachinesIdThenTheCachedOne()
        {
            // Loading the Empty scene is expected to create the callback handler object with this
            // name.
            SceneManager.LoadScene("Empty");
            Frames(1);
            Assert.NotNull(GameObject.Find("FingerprintServiceCallbackHandler"));

            var initialized = false;
            // Init and GetVisitorId are observables, and RunUntil pumps frames for up to three
            // seconds until the subscriber has fired.
            FingerprintService.Init().Subscribe(_ => initialized = true);
            Assert.True(RunUntil(() => initialized, 3));

            string first = null, second = null;
            FingerprintService.GetVisitorId().Subscribe(id => first = id);
            Assert.True(RunUntil(() => first != null, 3));
            // The id must be exactly 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", first);

            // The second call must answer within a single frame with the same id, which is the
            // cached value.
            FingerprintService.GetVisitorId().Subscribe(id => second = id);
            Frames(1);
            Assert.Equal(first, second);
        }

        /// <summary>
        /// The mode enum is nested and non-public, so each value is built by reflection from its
        /// int. The objects created with 0, 1 and 2 are named plain, anchored and transform.
        /// </summary>
        private static object Mode(int value) =>
            Enum.ToObject(typeof(AxAnimBlendLocalPosDelay).GetNestedType("LocalPosModeEnum", System.Reflection.BindingFlags.NonPublic), value);

        [Fact]
        public void BlendMovesByModeAndTheRatioPicksThePoints()
        {
            var start = new Vector3(0, 0, 0);
            var end = new Vector3(10, 20, 0);
            // Plain mode goes from (0,0,0) to (10,20,0) over 1 s. Five frames in, the asserts
            // expect the halfway point (5,10), and after fifteen frames the end, with IsPlaying
            // false.
            var plain = Add<AxAnimBlendLocalPosDelay>(new GameObject("plain"), ("_blendMode", Mode(0)), ("_pointStart", start), ("_pointEnd", end), ("_time", 1f));
            var fromTo = new GameObject("to");
            fromTo.transform.localPosition = new Vector3(4, 4, 0);
            // With a 0.5 s delay, the transform blend is still at "from" (x 0) after five frames
            // and reaches "to" (y 4) after fifteen.
            var byTransform = Add<AxAnimBlendLocalPosDelay>(new GameObject("transform"), ("_blendMode", Mode(2)),
                ("_pointStartTransform", new GameObject("from").transform), ("_pointEndTransform", fromTo.transform), ("_time", 1f), ("_delay", 0.5f));
            // Anchored mode on an object without a RectTransform is expected to leave the position
            // at (7,7,7).
            var anchoredWithoutRect = Add<AxAnimBlendLocalPosDelay>(new GameObject("anchored"), ("_blendMode", Mode(1)), ("_pointEnd", end));
            anchoredWithoutRect.transform.localPosition = new Vector3(7, 7, 7);
            Frames(1);

            plain.Play();
            byTransform.Play();
            anchoredWithoutRect.Play();
            Frames(5);
            Assert.Equal(5f, plain.transform.localPosition.x, 3);
            Assert.Equal(10f, plain.transform.localPosition.y, 3);
            Assert.Equal(0f, byTransform.transform.localPosition.x, 3);
            Frames(10);
            Assert.Equal(20f, plain.transform.localPosition.y, 3);
            Assert.False(plain.IsPlaying);
            Assert.Equal(4f, byTransform.transform.localPosition.y, 3);
            Assert.Equal(7f, anchoredWithoutRect.transform.localPosition.x, 3);

            // A time of 0 makes Play land on the end point at once. With the screen height at
            // 1000, widths 2000, 1400 and 1659 give aspect ratios 2.0, 1.4 and about 1.66, and the
            // expected end x values are 200 (max), 100 (min) and 150.
            var ratio = Add<AxAnimBlendLocalPosDelayAspectRatio>(new GameObject("ratio"), ("_blendMode", Mode(0)), ("_controlEndPointByAspectRatio", true),
                ("_pointEndMin", new Vector3(100, 0, 0)), ("_pointEndMax", new Vector3(200, 0, 0)), ("_time", 0f));
            Frames(1);
            Screen.height = 1000;
            foreach (var (width, x) in new[] { (2000, 200f), (1400, 100f), (1659, 150f) })
            {
                Screen.width = width;
                ratio.Play();
                Assert.Equal(x, ratio.transform.localPosition.x, 1);
            }
            Screen.width = 1920;
            Screen.height = 1080;
        }

        [Fact]
        public void SpriteFollowsTheBoolField()
        {
            var on = new Sprite();
            var off = new Sprite();
            var go = new GameObject("DisableLogo");
            var image = go.AddComponent<Image>();
            // The value is set before the bind exists, so the first frame shows the on sprite. The
            // switch to off is checked without a frame, so the bind must react to the model change
            // immediately.
            Model.Instance.Set("DisableLogo", true);
            Add<ModelBoolSpriteBind>(go, ("_onSprite", on), ("_offSprite", off));
            Frames(1);
            Assert.Same(on, image.sprite);
            Model.Instance.Set("DisableLogo", false);
            Assert.Same(off, image.sprite);
        }

        [Fact]
        public void TextRectFitsTheTextUpToItsShareOfTheContainer()
        {
            // The container is 500 wide. At 30 per symbol and a 0.8 cap (400), ten characters give
            // 300 and twenty characters (600) are clipped to 400.
            var container = new GameObject("container").AddComponent<RectTransform>();
            var scalable = new GameObject("scalable").AddComponent<RectTransform>();
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 500);
            var go = new GameObject("title");
            var text = go.AddComponent<TMP_Text>();
            var sizer = Add<TextRectAutoSizer>(go, ("_text", text), ("_symbolSize", 30f), ("_containerRect", container),
                ("_scalableRect", scalable), ("_widthMaxRate", 0.8f), ("_checkScreenSize", true));
            Frames(1);

            sizer.SetText("0123456789");
            Assert.Equal(300f, scalable.rect.width);
            Assert.Equal("0123456789", text.text);
            sizer.SetText(new string('x', 20));
            Assert.Equal(400f, scalable.rect.width);

            // Halving the container lowers the cap to 200. With _checkScreenSize on, the sizer is
            // expected to notice within six frames.
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 250);
            Frames(6);
            Assert.Equal(200f, scalable.rect.width);
        }

        [Fact]
        public void BackgroundMusicFollowsMuteAndWakesUpWhenStopped()
        {
            var music = new GameObject("music").AddComponent<AudioSource>();
            // Mute is set before BgSound is added, so it starts muted and silent. Clearing the
            // flag must unmute it and start playback without a frame.
            GlobalModel.Set("MuteMusicFocus", true);
            Add<BgSound>(new GameObject("bg"), ("_bgAudioSource", music));
            Frames(1);
            Assert.True(music.mute);
            Assert.False(music.isPlaying);

            GlobalModel.Set("MuteMusicFocus", false);
            Assert.False(music.mute);
            Assert.True(music.isPlaying);

            // After an external Stop, the wakeuper is expected to restart the music within two
            // frames.
            music.Stop();
            Add<BgSoundWakeuper>(new GameObject("wakeuper"), ("_bgAudioSource", music));
            Frames(2);
            Assert.True(music.isPlaying);
        }
    }
}
