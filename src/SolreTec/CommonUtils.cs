using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools;
using UnityEngine.SceneManagement;

namespace SolreTec
{
    public static class CommonUtils
    {
        public const string ReloadStateName = "Reload";

        /// <summary>
        /// Adds the states every game's main FSM can be sent to by the service: "Reload".
        /// </summary>
        public static void AddServiceStates(FSM fsm)
        {
            fsm.Add(new SReload());
        }

        /// <summary>
        /// "Reload" while the service asks for it, else null.
        /// </summary>
        public static string GetReloadStateName()
        {
            return GlobalModel.GetBool("NeedReload") ? ReloadStateName : null;
        }

        private class SReload : AState
        {
            public override string StateName => ReloadStateName;

            public SReload()
            {
                AddEnter(EnterThis);
            }

            private void EnterThis()
            {
                GlobalModel.Set("NeedReload", false);
                SceneLogger.ChangeScene(SceneManager.GetActiveScene().name);
            }
        }
    }
}
