/*
 * Writes the win from a double game response into the model and ignores every other kind of
 * response.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;

namespace FruitSlots.InternalFruit
{
    /// <summary>
    /// Takes double responses and stores their win in "DoubleWin".
    /// </summary>
    public class GameClientDoubleModule : AGameClientModule
    {
        public GameClientDoubleModule(DynamicModel model) : base(model)
        {
        }

        public override void OnResponseHandler(MwResponse res)
        {
            // Both modules receive every response, so fruit slot replies end up here and must
            // return early.
            if(res.ResponseDouble == null) return;
            // The win is cast and stored as long under "DoubleWin".
            Model.Set("DoubleWin", (long)res.ResponseDouble.Win);
        }
    }
}
