/*
 * Blend step that moves the object between two points by a factor f. It works in one of three
 * modes: local position from two vectors, anchored position on a RectTransform, or the local
 * positions of two reference transforms.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using UnityEngine;

namespace RocketGame.PilotCommon.Blends
{
    public class AxAnimBlendLocalPosDelay : AxAnimBlend
    {
        protected enum LocalPosModeEnum
        {
            [InspectorName("Vector 3 Local Pos")] VECTOR3, // point start and end position
            [InspectorName("Vector 3 Anchored Pos")] VECTOR3_ANCHORED, // point start and end position
            [InspectorName("Transform")] TRANSFORM // transforms start and end position
        }

        [SerializeField] protected LocalPosModeEnum _blendMode;
        
        [SerializeField] protected Vector3 _pointStart;
        [SerializeField] protected Vector3 _pointEnd;
        
        [SerializeField, Tooltip("На том же уровне вложенности, что и анимированный объект")] protected Transform _pointStartTransform;
        [SerializeField, Tooltip("На том же уровне вложенности, что и анимированный объект")] protected Transform _pointEndTransform;
        
        protected RectTransform _rectTransform;
        /// <summary>
        /// The cast is cached lazily; on an object without a RectTransform the result is null, so
        /// the cast is retried on every call.
        /// </summary>
        private RectTransform RectTransform => _rectTransform ? _rectTransform : _rectTransform = transform as RectTransform;

        //f - value between from 0 to 1 
        protected override void SetValues(float f)
        {
            switch (_blendMode)
            {
                case LocalPosModeEnum.VECTOR3:
                    // Vector3.Lerp clamps f to 0..1; with start (0,0,0), end (100,0,0) and f 0.25,
                    // the result is (25,0,0).
                    transform.localPosition = Vector3.Lerp(_pointStart, _pointEnd, f);
                    break;
                case LocalPosModeEnum.VECTOR3_ANCHORED:
                    if (!RectTransform)
                    {
                        // Anchored mode needs a RectTransform; without one, this step logs and
                        // leaves the object where it is.
                        Log.Error("No RectTransform for " + ToString());
                        return;
                    }
                    // The Vector3 result is converted to Vector2 for anchoredPosition, so z is
                    // dropped.
                    RectTransform.anchoredPosition = Vector3.Lerp(_pointStart, _pointEnd, f);
                    break;
                case LocalPosModeEnum.TRANSFORM:
                    // The reference positions are read on every step, so moving those transforms
                    // during the blend bends the path; their local positions are used as they are,
                    // so they only line up when they share the animated object's parent.
                    transform.localPosition = Vector3.Lerp(_pointStartTransform.localPosition, _pointEndTransform.localPosition, f);
                    break;
            }
        }
    }
}
