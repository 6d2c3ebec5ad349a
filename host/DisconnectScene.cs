// Stand-in for the game's "Disconnect" scene, which is not among these sources: it waits until the
// main game client is connected again, flags the disconnect for the next connection report and
// loads the FruitSlots scene again.
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using SolreTec.Common;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The scene the game goes to after seven seconds without an answer from the server.
    /// </summary>
    public class DisconnectScene : MonoBehaviourTool
    {
        public const string Name = "Disconnect";

        public DisconnectScene()
        {
            AddUpdate(UpdateThis);
        }

        public static void Build()
        {
            new GameObject(Name).AddComponent<DisconnectScene>();
        }

        private void UpdateThis()
        {
            if (GlobalModelFields.MainGameClient?.Connected != true) return;
            GlobalModelFields.DisconnectMetric = true;
            SceneLogger.ChangeScene(FruitSlotsScene.Name);
        }
    }
}
