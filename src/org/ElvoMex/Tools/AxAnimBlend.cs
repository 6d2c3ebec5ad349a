using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace org.ElvoMex.Tools
{
    /// <summary>
    /// Blends from 0 to 1 over Time seconds after Delay, handing each value to SetValues and
    /// ending on 1.
    /// </summary>
    public abstract class AxAnimBlend : AxAnim
    {
        [SerializeField] private float _time = 1;
        [SerializeField] private float _delay;

        public float Time => _time;
        public float Delay => _delay;

        protected override bool Animate(float elapsed)
        {
            if (elapsed < _delay) return true;
            var f = _time <= 0 ? 1 : Mathf.Clamp01((elapsed - _delay) / _time);
            SetValues(f);
            return f < 1;
        }

        protected abstract void SetValues(float f);
    }
}
