/*
 * Base state for the FSM. Subclasses register enter actions, exit actions and event bindings, and
 * the state counts as running only while it is its FSM's current state.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    /// <summary>
    /// A state: enter and exit actions, loops and one-shot calls timed from each entry, and
    /// bindings that hear the FSM's events only while this state is current.
    /// </summary>
    public abstract class AState : SimpleBehaviourTool
    {
        private readonly List<Action> _enter = new List<Action>();
        private readonly List<Action> _exit = new List<Action>();
        private readonly List<Event> _events = new List<Event>();

        public abstract string StateName { get; }
        public FSM Parent { get; internal set; }

        /// <summary>
        /// Gates enter actions and event delivery; a state without a parent is never running.
        /// </summary>
        protected override bool IsRunning => Parent?.Current == this;

        protected void AddEnter(Action action) => _enter.Add(action);
        protected void AddExit(Action action) => _exit.Add(action);

        protected void Bind(string name, Action handler) => _events.Add(Event.Create(name, handler));
        protected void Bind<T>(string name, Action<T> handler) => _events.Add(Event.Create(name, handler));
        protected void Bind<T1, T2>(string name, Action<T1, T2> handler) => _events.Add(Event.Create(name, handler));

        internal void EnterState()
        {
            ResetLoops();
            foreach (var action in _enter)
            {
                // Checked before each action, so if an enter action changes the FSM's state, the
                // remaining ones are skipped.
                if (!IsRunning) return;
                action();
            }
        }

        internal void Exit()
        {
            _exit.ForEach(a => a());
        }

        internal void Invoke(string name, object[] args)
        {
            // Iterates a copy and rechecks IsRunning each time, so a handler that changes state
            // stops delivery to this state's later bindings.
            foreach (var e in _events.ToArray())
            {
                if (!IsRunning) return;
                if (e.Name == name) e.Call(args);
            }
        }
    }
}
