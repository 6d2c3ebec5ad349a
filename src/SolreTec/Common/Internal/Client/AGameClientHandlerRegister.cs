/*
 * At start, builds the game's client handler from the current model and the global main client,
 * and installs it as that client's handler in place of any earlier one.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// At start, hands the game's handler to the main client.
    /// </summary>
    public abstract class AGameClientHandlerRegister : Binder
    {
        protected AGameClientHandlerRegister()
        {
            AddStart(Register);
        }

        private void Register()
        {
            var gameClient = GlobalModelFields.MainGameClient;
            gameClient.ClientHandler = CreateGameClientHandler(Model, gameClient);
        }

        protected abstract IGameClientHandler CreateGameClientHandler(DynamicModel model, IGameClientMainRequester gameClient);
    }
}
