/*
 * Typed accessors over two global model keys, holding the shared main game client and a disconnect
 * flag; both live in GlobalModel, not in a scene's model.
 */
using org.ElvoMex.Core.Settings;
using SolreTec.Common.Internal.Client;

namespace SolreTec.Common
{
    /// <summary>
    /// Fields of the global model that outlive the game scenes.
    /// </summary>
    public static class GlobalModelFields
    {
        /// <summary>
        /// While this is set, a new MainGameClientBehaviour destroys itself; the owning behaviour
        /// clears it on destroy.
        /// </summary>
        public static IGameClientMainRequester MainGameClient
        {
            get => GlobalModel.Get<IGameClientMainRequester>("MainGameClient");
            set => GlobalModel.Set("MainGameClient", value);
        }

        /// <summary>
        /// DisconnectScene sets this once the main client is connected again.
        /// </summary>
        public static bool DisconnectMetric
        {
            get => GlobalModel.GetBool("DisconnectMetric");
            set => GlobalModel.Set("DisconnectMetric", value);
        }
    }
}
