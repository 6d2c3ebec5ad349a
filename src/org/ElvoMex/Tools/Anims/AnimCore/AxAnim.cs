using org.ElvoMex.Core;
using UnityEngine;

namespace org.ElvoMex.Tools.Anims.AnimCore
{
    /// <summary>
    /// A played animation: its time runs at SpeedRate from Play until it ends or is stopped.
    /// </summary>
    public abstract class AxAnim : MonoBehaviourTool
    {
        private float _elapsed;

        public float SpeedRate { get; set; } = 1;
        public bool IsPlaying { get; private set; }

        protected AxAnim()
        {
            AddUpdate(UpdateAnim);
        }

        public virtual void Play()
        {
            IsPlaying = true;
            Apply(0);
        }

        public virtual void Stop()
        {
            IsPlaying = false;
        }

        private void UpdateAnim()
        {
            if (!IsPlaying) return;
            Apply(_elapsed + Time.deltaTime * SpeedRate);
        }

        private void Apply(float elapsed)
        {
            _elapsed = elapsed;
            if (!Animate(elapsed)) IsPlaying = false;
        }

        /// <summary>
        /// Shows the animation at this time since Play; false once it has ended.
        /// </summary>
        protected abstract bool Animate(float elapsed);
    }
}
