/*
 * Unity component kept as a single instance that classifies the running platform at Start from
 * Application.platform and publishes an IsMobile flag to Core.Settings.GlobalModel. Query methods
 * then answer from CurrentPlatform, BrowserDetails and DeviceDetails. When DeviceDetails is null
 * they fall back to Screen values or fixed defaults. Awake keeps the first instance across scene
 * loads and destroys any later duplicate. OnDestroy clears Instance only when that first instance
 * goes.
 */
using UnityEngine;

namespace org.ElvoMex.ToolsWebGL
{
    public class WebPlatformService : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null before the first instance wakes and after that instance is
        /// destroyed.
        /// </summary>
        public static WebPlatformService Instance;
        
        public PlatformType CurrentPlatform { get; private set; } = PlatformType.Unknown;
        public string UserAgent { get; private set; } = string.Empty;
        public BrowserInfo BrowserDetails { get; private set; } = new BrowserInfo();
        public DetailedDeviceInfo DeviceDetails { get; private set; }
        public bool IsMobileByUserAgent { get; private set; }
        
        private static int IsPWA() { return 0; }
        
        private void Awake()
        {
            if (Instance == null) 
            { 
                Instance = this; 
                DontDestroyOnLoad(gameObject); 
            }
            else 
            { 
                Destroy(gameObject); 
            }
        }
        
        private void Start()
        {
            DetectPlatform();
        }
        
        private void OnDestroy()
        {
            if (Instance == this) 
                Instance = null;
        }
        
        /// <summary>
        /// Public so it can be run again. Each run overwrites CurrentPlatform and publishes the
        /// IsMobile key again.
        /// </summary>
        public void DetectPlatform()
        {
            // The platform comes from the engine; a WebGL build in a phone or tablet browser counts
            // as mobile.
            CurrentPlatform = GetFallbackPlatform();
            Core.Settings.GlobalModel.Set("IsMobile", IsMobile());
        }
        
        /// <summary>
        /// Maps the four exact, case-sensitive strings to PlatformType. Anything else, including
        /// null, gives Unknown.
        /// </summary>
        private PlatformType ParsePlatform(string platformString)
        {
            switch (platformString)
            {
                case "iOS": return PlatformType.iOS;
                case "Android": return PlatformType.Android;
                case "OtherMobile": return PlatformType.OtherMobile;
                case "PC": return PlatformType.PC;
                default: return PlatformType.Unknown;
            }
        }
        
        /// <summary>
        /// The editor and any platform not listed give Unknown, so IsMobile and IsPC both return
        /// false there.
        /// </summary>
        private PlatformType GetFallbackPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer: return PlatformType.iOS;
                case RuntimePlatform.Android: return PlatformType.Android;
                case RuntimePlatform.WebGLPlayer: return Application.isMobilePlatform ? PlatformType.OtherMobile : PlatformType.PC;
                case RuntimePlatform.WindowsPlayer: return PlatformType.PC;
                case RuntimePlatform.OSXPlayer: return PlatformType.PC;
                case RuntimePlatform.LinuxPlayer: return PlatformType.PC;
                default: return PlatformType.Unknown;
            }
        }
        
        public bool IsMobile()
        {
            return CurrentPlatform == PlatformType.Android || 
                   CurrentPlatform == PlatformType.iOS || 
                   CurrentPlatform == PlatformType.OtherMobile;
        }
        
        /// <summary>
        /// Leaves out OtherMobile, so a WebGL build in a phone browser returns false here but true
        /// for IsMobile.
        /// </summary>
        public bool IsMainMobile()
        {
            return CurrentPlatform == PlatformType.Android || 
                   CurrentPlatform == PlatformType.iOS;
        }
        
        public bool IsPC()
        {
            return CurrentPlatform == PlatformType.PC;
        }
        
        public bool IsiOS()
        {
            return CurrentPlatform == PlatformType.iOS;
        }
        
        public bool IsAndroid()
        {
            return CurrentPlatform == PlatformType.Android;
        }
        
        public bool IsOtherMobile()
        {
            return CurrentPlatform == PlatformType.OtherMobile;
        }
        
        /// <summary>
        /// Decided by the exact platformType string in BrowserDetails, not by CurrentPlatform. The
        /// same holds for IsDesktop and IsMobilePhone.
        /// </summary>
        public bool IsTablet()
        {
            return BrowserDetails != null && BrowserDetails.platformType == "tablet";
        }
        
        public bool IsDesktop()
        {
            return BrowserDetails != null && BrowserDetails.platformType == "desktop";
        }
        
        public bool IsMobilePhone()
        {
            return BrowserDetails != null && BrowserDetails.platformType == "mobile";
        }
        
        /// <summary>
        /// Falls back to "Unknown" when BrowserDetails or its browserName is null.
        /// </summary>
        public string GetBrowserName()
        {
            return BrowserDetails?.browserName ?? "Unknown";
        }
        
        public string GetOSName()
        {
            return BrowserDetails?.osName ?? "Unknown";
        }
        
        public Vector2Int GetScreenSize()
        {
            // With no details from the browser, the screen size is Screen's.
            if (DeviceDetails != null)
                return new Vector2Int(DeviceDetails.width, DeviceDetails.height);
            return new Vector2Int(Screen.width, Screen.height);
        }
        
        /// <summary>
        /// Defaults to 1 when DeviceDetails is null.
        /// </summary>
        public float GetPixelRatio()
        {
            return DeviceDetails?.pixelRatio ?? 1f;
        }

        /// <summary>
        /// The fallback divides as floats, so a Screen.height of 0 gives infinity or NaN rather
        /// than an exception.
        /// </summary>
        public float GetAspectRatio()
        {
            return DeviceDetails?.aspectRatio ?? ((float)Screen.width / Screen.height);
        }
        
        public string GetOrientation()
        {
            return DeviceDetails?.orientation ?? "unknown";
        }
        
        public bool IsFullscreen()
        {
            return DeviceDetails?.isFullscreen ?? false;
        }
        
        public bool CanRequestFullscreen()
        {
            return DeviceDetails?.canRequestFullscreen ?? false;
        }
        
        /// <summary>
        /// The URL check matches the text pwa=true anywhere in the page address and is
        /// case-sensitive.
        /// </summary>
        public static bool IsPlatformPWA()
        {
            return IsPWA() == 1 || Application.absoluteURL.Contains("pwa=true");
        }
        
        /// <summary>
        /// Returns a display label. PC maps to "Desktop" and OtherMobile to "Other Mobile".
        /// </summary>
        public string GetMobileType()
        {
            switch (CurrentPlatform)
            {
                case PlatformType.iOS: return "iOS";
                case PlatformType.Android: return "Android";
                case PlatformType.OtherMobile: return "Other Mobile";
                case PlatformType.PC: return "Desktop";
                default: return "Unknown";
            }
        }
    }
}
