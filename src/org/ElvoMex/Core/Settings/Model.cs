/*
 * Static access to the current scene's DynamicModel; Instance must be assigned before EventManager
 * or Set is used, since neither checks for null.
 */
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core.Settings
{
    /// <summary>
    /// The current game scene's model.
    /// </summary>
    public static class Model
    {
        public static DynamicModel Instance { get; set; }

        public static EventManager EventManager => Instance.EventManager;

        public static void Set(string key, object value)
        {
            Instance.Set(key, value);
        }
    }
}
