using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core.Path
{
    /// <summary>
    /// A sequence of waits and actions, advanced by DoUpdate with the frame time; time left over
    /// from a wait counts toward the next one.
    /// </summary>
    public class CPath
    {
        private readonly List<(float wait, Action action)> _steps = new List<(float, Action)>();
        private int _index;
        private float _elapsed;

        public bool IsPlaying => _index < _steps.Count;

        public static CPath Create()
        {
            return new CPath();
        }

        public CPath Wait(float seconds)
        {
            _steps.Add((seconds, null));
            return this;
        }

        public CPath Action(Action action)
        {
            _steps.Add((0, action));
            return this;
        }

        public void DoUpdate(float time)
        {
            _elapsed += time;
            while (_index < _steps.Count)
            {
                var (wait, action) = _steps[_index];
                if (action != null)
                {
                    _index++;
                    action();
                    continue;
                }
                if (_elapsed < wait) return;
                _elapsed -= wait;
                _index++;
            }
        }
    }
}
