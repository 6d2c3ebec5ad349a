using System;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// A timed call: first after the delay (a negative delay waits one interval), then every
    /// interval, or only once. A frame longer than the interval calls it once, not to catch up.
    /// </summary>
    internal class Loop
    {
        private readonly Action _action;
        private readonly float _interval;
        private readonly float _delay;
        private readonly bool _once;
        private float _left;
        private bool _done;

        public Loop(Action action, float interval, float delay, bool once)
        {
            _action = action;
            _interval = interval;
            _delay = delay;
            _once = once;
            Reset();
        }

        public void Reset()
        {
            _left = _delay < 0 ? _interval : _delay;
            _done = false;
        }

        public void Tick(float deltaTime)
        {
            if (_done) return;
            _left -= deltaTime;
            if (_left > 0) return;
            if (_once) _done = true;
            _left = _left + _interval > 0 ? _left + _interval : _interval;
            _action();
        }
    }
}
