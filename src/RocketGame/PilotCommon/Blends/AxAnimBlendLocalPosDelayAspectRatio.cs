/*
 * Before playing, picks the blend's start and/or end point from the screen aspect ratio. It
 * interpolates between a min and a max point across the configured aspect range and then hands the
 * result to the base blend. Only the two vector modes are affected.
 */
using UnityEngine;

namespace RocketGame.PilotCommon.Blends
{
    public class AxAnimBlendLocalPosDelayAspectRatio : AxAnimBlendLocalPosDelay
    {
        [SerializeField] private float _minAspectRatio = 1.540f;
        [SerializeField, Space(26)] private float _maxAspectRatio = 1.778f;
        
        [SerializeField, Space] private bool _controlStartPointByAspectRatio;
        [SerializeField] private bool _controlEndPointByAspectRatio;
        
        [SerializeField, Space] private Vector3 _pointStartMin;
        [SerializeField] private Vector3 _pointStartMax;
        
        [SerializeField, Space] private Vector3 _pointEndMin;
        [SerializeField] private Vector3 _pointEndMax;
        
        public override void Play()
        {
            // This must run before base.Play so that the blend starts with the recomputed points.
            SetupAspectRatioOptions();
            base.Play();
        }

        private void SetupAspectRatioOptions()
        {
            // Transform mode reads its points from reference transforms, so there is nothing to
            // override here.
            if (_blendMode != LocalPosModeEnum.VECTOR3 && 
                _blendMode != LocalPosModeEnum.VECTOR3_ANCHORED)
            {
                return;
            }
            if (!_controlStartPointByAspectRatio && 
                !_controlEndPointByAspectRatio)
            {
                return;
            }

            // The float cast avoids integer division of width by height.
            var aspectRatio = (float)Screen.width / Screen.height;
            if (_controlStartPointByAspectRatio)
            {
                Vector3 startPoint;
                // At or above the max ratio, the max point is used; at or below the min ratio, the
                // min point; in between, a proportional mix.
                if (aspectRatio >= _maxAspectRatio)
                {
                    startPoint = _pointStartMax;
                }
                else if (aspectRatio <= _minAspectRatio)
                {
                    startPoint = _pointStartMin;
                }
                else
                {
                    // Example: with a ratio of 1.659, a min of 1.540 and a max of 1.778,
                    // InverseLerp gives 0.119/0.238 = 0.5, so the start point lands halfway
                    // between the min and max points.
                    startPoint = Vector3.Lerp(_pointStartMin, _pointStartMax, Mathf.InverseLerp(_minAspectRatio, _maxAspectRatio, aspectRatio));
                }
                // This overwrites the serialized _pointStart at runtime, so the inspector value is
                // replaced on each Play.
                _pointStart = startPoint;
            }
            if (_controlEndPointByAspectRatio)
            {
                Vector3 endPoint;
                if (aspectRatio >= _maxAspectRatio)
                {
                    endPoint = _pointEndMax;
                }
                else if (aspectRatio <= _minAspectRatio)
                {
                    endPoint = _pointEndMin;
                }
                else
                {
                    endPoint = Vector3.Lerp(_pointEndMin, _pointEndMax, Mathf.InverseLerp(_minAspectRatio, _maxAspectRatio, aspectRatio));
                }
                _pointEnd = endPoint;
            }
        }
    }
}
