namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// Where a client connects and how it times, retries and compresses its traffic.
    /// </summary>
    public class TcpConfig
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; }
        public int SendTimeoutMs { get; set; } = 5000;
        public int ReadTimeoutMs { get; set; } = 5000;
        public int ReconnectDelayMls { get; set; } = 1000;
        public int MaxBackoffMs { get; set; } = 4000;
        public int PingTimeLoopMs { get; set; } = 3000;
        public bool Compression { get; set; } = true;
        public int CompressionFromSize { get; set; } = 1024;
    }
}
