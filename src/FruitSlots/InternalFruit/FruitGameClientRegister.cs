/*
 * Factory hook that the base register calls to build the handler for a model and main requester;
 * here it returns a new FruitGameClient.
 */
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;

namespace FruitSlots.InternalFruit
{
    public class FruitGameClientRegister : AGameClientHandlerRegister
    {
        protected override IGameClientHandler CreateGameClientHandler(DynamicModel model, IGameClientMainRequester gameClient)
        {
            return new FruitGameClient(model, gameClient);
        }
    }
}
