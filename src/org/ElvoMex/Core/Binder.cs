/*
 * Base component that binds to the current model's event manager at start and keeps an undo action
 * for each AutoBind, then runs all of them on destroy.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// A component bound to the current game model: it binds in BindOnStart, and what it binds
    /// with AutoBind is unbound when it is destroyed.
    /// </summary>
    public class Binder : MonoBehaviourTool
    {
        private readonly List<Action> _unbind = new List<Action>();

        /// <summary>
        /// Read on each access, so a Binder uses whatever model instance is current at that moment.
        /// </summary>
        protected DynamicModel Model => Settings.Model.Instance;

        public Binder()
        {
            AddStart(BindOnStart);
            AddDestroy(UnbindAll);
        }

        protected virtual void BindOnStart()
        {
        }

        protected void AutoBind(string name, Action handler)
        {
            var events = Model.EventManager;
            events.Bind(name, handler);
            // The undo captures the event manager used here, so unbinding reaches it even if the
            // current model has changed since.
            _unbind.Add(() => events.UnBind(name, handler));
        }

        protected void AutoBind<T>(string name, Action<T> handler)
        {
            var events = Model.EventManager;
            events.Bind(name, handler);
            _unbind.Add(() => events.UnBind(name, handler));
        }

        protected void AutoBind<T1, T2>(string name, Action<T1, T2> handler)
        {
            var events = Model.EventManager;
            events.Bind(name, handler);
            _unbind.Add(() => events.UnBind(name, handler));
        }

        protected void AutoBind<T1, T2, T3>(string name, Action<T1, T2, T3> handler)
        {
            var events = Model.EventManager;
            events.Bind(name, handler);
            _unbind.Add(() => events.UnBind(name, handler));
        }

        private void UnbindAll()
        {
            // Runs the undo actions in bind order and then clears them, so a second call does
            // nothing.
            _unbind.ForEach(u => u());
            _unbind.Clear();
        }
    }
}
