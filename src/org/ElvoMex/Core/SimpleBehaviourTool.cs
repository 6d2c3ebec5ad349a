using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Timed loops for a plain object; its owner calls DoUpdate with the frame time.
    /// </summary>
    public class SimpleBehaviourTool
    {
        private readonly List<Loop> _loops = new List<Loop>();

        protected void AddLoop(Action action, float interval, float delay = 0, string name = "")
        {
            _loops.Add(new Loop(action, interval, delay, false));
        }

        protected void AddOne(Action action, float delay)
        {
            _loops.Add(new Loop(action, 0, delay, true));
        }

        /// <summary>
        /// False stops the remaining loops of this update, as when a state is left from a loop.
        /// </summary>
        protected virtual bool IsRunning => true;

        protected void ResetLoops()
        {
            _loops.ForEach(l => l.Reset());
        }

        public virtual void DoUpdate(float time)
        {
            foreach (var loop in _loops.ToArray())
            {
                if (!IsRunning) return;
                loop.Tick(time);
            }
        }
    }
}
