using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;

namespace FruitSlots._SRC
{
    /// <summary>
    /// The fruit scene's model and main FSM.
    /// </summary>
    public static class Settings
    {
        public static DynamicModel Model
        {
            get => org.ElvoMex.Core.Settings.Model.Instance;
            set => org.ElvoMex.Core.Settings.Model.Instance = value;
        }

        public static FSM Fsm { get; set; }
    }
}
