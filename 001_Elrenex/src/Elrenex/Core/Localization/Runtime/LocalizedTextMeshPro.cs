/*
 * Keeps a TMP text in step with LocalizationManager. It listens for language changes only while
 * enabled, and rewrites the text on enable, on each change and whenever UseCustomKey or
 * LocalizationKey is set. The text found at Awake becomes the default key.
 */
using TMPro;
using UnityEngine;

namespace Elrenex.Core.Localization.Runtime
{
    /// <summary>
    /// Shows the loaded pack's text on the TMP text beside it. The key is LocalizationKey when
    /// UseCustomKey is set, else the text the component started with.
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class LocalizedTextMeshPro : MonoBehaviour
    {
        [SerializeField] private bool _useCustomKey;
        [SerializeField] private string _localizationKey;
        private TMP_Text _text;
        private string _defaultKey;

        public bool UseCustomKey
        {
            get => _useCustomKey;
            set
            {
                _useCustomKey = value;
                Refresh();
            }
        }

        public string LocalizationKey
        {
            get => _localizationKey;
            set
            {
                _localizationKey = value;
                Refresh();
            }
        }

        private void Awake()
        {
            _text = GetComponent<TMP_Text>();
            // Refresh may call Awake again, and ??= keeps the first recorded text instead of
            // replacing the key with an already localized text.
            _defaultKey ??= _text != null ? _text.text : string.Empty;
        }

        private void OnEnable()
        {
            LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
            Refresh();
        }

        private void OnDisable()
        {
            LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(CultureCodes _) => Refresh();

        private void Refresh()
        {
            // The property setters can run before Unity calls Awake, so Refresh initializes on
            // demand and does nothing without a TMP_Text.
            if (_text == null) Awake();
            if (_text == null) return;
            // With UseCustomKey set but no key, the manager returns an empty string.
            var key = _useCustomKey ? _localizationKey : _defaultKey;
            _text.text = LocalizationManager.Instance.GetLocalizedText(key);
        }
    }
}
