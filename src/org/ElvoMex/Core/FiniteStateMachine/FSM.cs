/*
 * Keeps states by name and forwards frame updates and invoked events only to the current state.
 * Add must come before Start or Change, because a name that was never added is logged and leaves
 * the current state unchanged. A successful change exits the old state before the new one enters,
 * and changing to the current name exits and re-enters it.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    /// <summary>
    /// States by name; one is current, gets the updates and the invoked events.
    /// </summary>
    public class FSM
    {
        private readonly Dictionary<string, AState> _states = new Dictionary<string, AState>();

        public AState Current { get; private set; }

        public void Add(AState state)
        {
            state.Parent = this;
            // Adding a second state with the same name replaces the first.
            _states[state.StateName] = state;
        }

        public void Start(string name)
        {
            Change(name);
        }

        public void Change(string name)
        {
            if (!_states.TryGetValue(name, out var next))
            {
                Log.Error($"FSM has no state {name}; stays in {Current?.StateName}");
                return;
            }
            var previous = Current;
            previous?.Exit();
            Current = next;
            next.EnterState();
        }

        public void DoUpdate(float time)
        {
            Current?.DoUpdate(time);
        }

        public void Invoke(string name, params object[] args)
        {
            Current?.Invoke(name, args);
        }
    }
}
