/*
 * Moves the star in a straight line from a start point to an end point over TimePlayAnim seconds,
 * then deactivates it; Play restarts a flight and the per-frame update advances it while IsPlaying
 * is set.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace FruitSlots._SRC.Field {
    /// <summary>
    /// A star that flies from one position to another in TimePlayAnim seconds, then hides.
    /// </summary>
    public class ReelsLuckyStar : MonoBehaviourTool {
        [SerializeField] private float _timePlayAnim = 0.6f;

        private Vector3 _from;
        private Vector3 _to;
        private float _elapsed;

        public float TimePlayAnim => _timePlayAnim;
        public bool IsPlaying { get; private set; }

        public ReelsLuckyStar() {
            AddUpdate(UpdateThis);
        }

        public void Play(Vector3 from, Vector3 to) {
            _from = from;
            _to = to;
            _elapsed = 0;
            IsPlaying = true;
            transform.position = from;
            gameObject.SetActive(true);
        }

        private void UpdateThis() {
            if (!IsPlaying) return;
            _elapsed += Time.deltaTime;
            // Lerp clamps the fraction, so the last frame lands exactly on the end point; a zero
            // or negative time jumps there at once.
            transform.position = Vector3.Lerp(_from, _to, _timePlayAnim <= 0 ? 1 : _elapsed / _timePlayAnim);
            if (_elapsed < _timePlayAnim) return;
            IsPlaying = false;
            gameObject.SetActive(false);
        }
    }
}
