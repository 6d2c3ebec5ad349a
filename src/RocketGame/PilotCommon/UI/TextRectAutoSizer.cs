/*
 * Sets a rect's width from the text length times a per-symbol size, capped at a share of the
 * container's width, before setting the text. When enabled, a loop reapplies the text whenever the
 * container width no longer matches the cap used last time.
 */
using UnityEngine;

namespace RocketGame.PilotCommon.UI
{
    public class TextRectAutoSizer : TextSizeTools
    {
        [SerializeField] private RectTransform _containerRect;
        [SerializeField] private RectTransform _scalableRect;
        [SerializeField] private float _widthMaxRate; //процент макс. длины от доступной ширны
        [SerializeField] private bool _checkScreenSize;

        /// <summary>
        /// The cap width from the last SetText, used to detect container resizes.
        /// </summary>
        private float _maxSize = 0;
        
        public TextRectAutoSizer()
        {
            AddLoop(CheckScreenSize, 0.5f, -1f); //проверяем range экрана
        }
        
        // Проверяем, если screen range меняеться, перезаписываем title
        private void CheckScreenSize()
        {
            if (!_checkScreenSize)
            {
                return;
            }
            
            // Approximately absorbs float noise, so only a real change in the container width
            // triggers a relayout.
            if (!Mathf.Approximately(_widthMaxRate * _containerRect.rect.size.x, _maxSize))
            {
                SetText(Text.text);
            }
        }
        
        public override void SetText(string str)
        {
            // Null text counts as length 0 and gives a width of 0.
            var len = str?.Length ?? 0;
            _maxSize = _widthMaxRate * _containerRect.rect.size.x;
            // Example: a rate of 0.8 and a container of 500 give a cap of 400; 10 characters at 24
            // give 240, while 20 characters would give 480, capped to 400.
            var xSize = Mathf.Min(_widthMaxRate * _containerRect.rect.size.x, len * SymbolSize);
            
            _scalableRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xSize);
            base.SetText(str);
        }
    }
}
