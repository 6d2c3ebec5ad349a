/*
 * Base for text widgets: holds a TMP text and serialized per-symbol and font sizes. SetText is
 * virtual so that subclasses can resize their layout before the text is assigned.
 */
using org.ElvoMex.Core;
using TMPro;
using UnityEngine;

namespace RocketGame.PilotCommon.UI
{
    public class TextSizeTools : MonoBehaviourPathEx
    {
        [SerializeField] private TMP_Text _text;
        protected TMP_Text Text => _text;
        
        [SerializeField] private float _symbolSize;
        protected float SymbolSize => _symbolSize;

        [SerializeField] private float _fontSize;
        protected float FontSize => _fontSize;

        private RectTransform _rt;
        /// <summary>
        /// The RectTransform is looked up once and then cached.
        /// </summary>
        protected RectTransform Rt
        {
            get
            {
                if (_rt == null)
                {
                    _rt = gameObject.GetComponent<RectTransform>();
                }
                return _rt;
            }
        }
        
        public virtual void SetText(string str)
        {
            Text.text = str;
        }

        /// <summary>
        /// Asks TMP for the preferred size within the given bounds and clamps each axis to those
        /// bounds.
        /// </summary>
        private Vector2 CalculateTextSize(Vector2 maxDimensions) //возвращает размер блока для текста, прогоняя размер блока через текст
        {
            Vector2 preferredValues = Text.GetPreferredValues(maxDimensions.x, maxDimensions.y);
            return new Vector2(Mathf.Min(preferredValues.x, maxDimensions.x), Mathf.Min(preferredValues.y, maxDimensions.y));
        }

        private void GetText()
        {
            _text = GetComponent<TMP_Text>();
        }
        
        /// <summary>
        /// Measures a single "0" in this object's rect as the per-symbol width and records the font
        /// size; the original text is restored afterwards.
        /// </summary>
        private void InitSettings()
        {
            var initial = _text.text;
            _text.text = "0";
            _symbolSize = CalculateTextSize(GetComponent<RectTransform>().rect.size).x;
            _fontSize = _text.fontSize;
            _text.text = initial;
        }

        /// <summary>
        /// Goes through the virtual SetText, so subclass sizing applies here too.
        /// </summary>
        protected virtual void SetTextTest(string str)
        {
            SetText(str);
        }
    }
}
