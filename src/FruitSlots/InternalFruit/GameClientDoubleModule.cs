using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;

namespace FruitSlots.InternalFruit
{
    /// <summary>
    /// Takes double responses, but it currently ignores them and is not in the fruit client's
    /// module list.
    /// </summary>
    public class GameClientDoubleModule : AGameClientModule
    {
        public GameClientDoubleModule(DynamicModel model) : base(model)
        {
        }

        public override void OnResponseHandler(MwResponse res)
        {
            if(res.ResponseDouble == null) return;
        }
    }
}
