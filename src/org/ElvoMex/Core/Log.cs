using log4net;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// The game's log, written through log4net under the "GAME" logger.
    /// </summary>
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger("GAME");

        public static void Info(object message)
        {
            Logger.Info(message);
        }

        public static void Warn(object message)
        {
            Logger.Warn(message);
        }

        public static void Error(object message)
        {
            Logger.Error(message);
        }
    }
}
