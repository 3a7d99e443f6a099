/*
 * Keeps a UI Text showing the translation of a serialized key. Awake caches the Text, registers
 * for localization events and writes the current translation, and each LanguageChanged event
 * rewrites the text from the loaded dictionary.
 */
namespace Evrivik.RCTM.L10N
{
    using Events;
    using UI;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Text))]
    [DisallowMultipleComponent]
    public class TranslatableText:MonoBehaviour, IEventObserver
    {
        public string LocalizedStringId
        {
            get { return this.localizedStringId; }
            set
            {
                // A null value is ignored. A new key is not shown until ApplyTranslation runs
                // again, for example on the next language change.
                if(value != null)
                {
                    this.localizedStringId = value;
                }
            }
        }

        public void Awake()
        {
            EventSystem.Register(this, typeof(LocalizationEvent));

            this.textToTranslate = gameObject.GetComponent<Text>();
            // If a language load is still running, this can show the key itself. The
            // LanguageChanged event at the end of the load replaces it.
            this.ApplyTranslation();
        }

        public void HandleEvent(System.IComparable gameEvent, object data)
        {
            if(gameEvent is LocalizationEvent)
            {
                LocalizationEvent localEvent = (LocalizationEvent) gameEvent;
                switch(localEvent)
                {
                    case LocalizationEvent.LanguageChanged:
                    {
                        this.ApplyTranslation();
                        break;
                    }
                    default: break; // NOTE to fallthrough/prevent error.
                }
            }
        }
        private void ApplyTranslation()
        {
            // A null or empty key leaves whatever text the component already displays.
            if(this.textToTranslate != null && this.localizedStringId != null && this.localizedStringId.Length > 0 )
            {
                this.textToTranslate.text = Localization.Instance.GetLocalizedString(this.localizedStringId);
            }
        }

        #region SerializeFields

        [TextArea(1, 10)]
        [SerializeField]
        protected string localizedStringId;
        #endregion

        #region Cached variables

        private Text textToTranslate;
        #endregion
    }
}
