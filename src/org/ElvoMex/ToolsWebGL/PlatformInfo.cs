namespace org.ElvoMex.ToolsWebGL
{
    public enum PlatformType
    {
        Unknown,
        PC,
        iOS,
        Android,
        OtherMobile,
    }

    /// <summary>
    /// What the browser tells of itself.
    /// </summary>
    public class BrowserInfo
    {
        public string platformType;
        public string browserName;
        public string osName;
    }

    /// <summary>
    /// What the browser tells of the device's screen.
    /// </summary>
    public class DetailedDeviceInfo
    {
        public int width;
        public int height;
        public float pixelRatio;
        public float aspectRatio;
        public string orientation;
        public bool isFullscreen;
        public bool canRequestFullscreen;
    }
}
