using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    /// <summary>
    /// The model of one game scene, seeded with its starting values.
    /// </summary>
    public class GameModel : DynamicModel
    {
        public GameModel(Dictionary<string, object> initialParams) : base(initialParams)
        {
        }
    }
}
