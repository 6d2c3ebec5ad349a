/*
 * Exposes one process-wide DynamicModel through static methods, so any code can read, write and
 * subscribe to shared values without holding a reference. The instance is created with the class
 * and never replaced, so subscriptions made on EventManager stay valid for the life of the
 * process.
 */
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core.Settings
{
    /// <summary>
    /// One model for the whole process, kept across scene loads.
    /// </summary>
    public static class GlobalModel
    {
        private static readonly DynamicModel Instance = new DynamicModel();

        public static EventManager EventManager => Instance.EventManager;

        public static void Set(string key, object value) => Instance.Set(key, value);
        public static T Get<T>(string key, T defaultValue = default) => Instance.Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Instance.GetInt(key, defaultValue);
        public static long GetLong(string key, long defaultValue = 0) => Instance.GetLong(key, defaultValue);
        public static bool GetBool(string key, bool defaultValue = false) => Instance.GetBool(key, defaultValue);
        public static string GetString(string key, string defaultValue = null) => Instance.GetString(key, defaultValue);
    }
}
