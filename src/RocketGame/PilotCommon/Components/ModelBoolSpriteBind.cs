/*
 * Switches an Image between two sprites according to a bool model field, whose name falls back to
 * the GameObject's name when left empty.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.PilotCommon.Components
{
    [RequireComponent(typeof(Image))]
    public class ModelBoolSpriteBind : Binder
    {
        [SerializeField] private string _fieldName;
        [SerializeField] private Sprite _onSprite;
        [SerializeField] private Sprite _offSprite;

        private Image _image;

        public ModelBoolSpriteBind()
        {
            AddAwake(AwakeThis);
        }

        private void AwakeThis()
        {
            if (string.IsNullOrEmpty(_fieldName))
            {
                // An empty field name falls back to the object's name, so a GameObject called
                // "Sound" follows the "Sound" field.
                _fieldName = gameObject.name;
            }

            _image = GetComponent<Image>();
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            // The event name is built as "On" + field + "Changed"; for the field "Sound" that is
            // "OnSoundChanged".
            AutoBind<bool>("On" + _fieldName + "Changed", OnValueChanged);
            // Applies the current value once, so the sprite is right before any change event;
            // _image was set in Awake.
            OnValueChanged(Model.GetBool(_fieldName));
        }
        
        private void OnValueChanged(bool value)
        {
            _image.sprite = value ? _onSprite : _offSprite;
        }
    }
}
