/*
 * Keeps one lazily created manager holding a key-to-text dictionary for the current culture.
 * LoadLanguagePack reads the file, swaps in the dictionary and raises OnLanguageChanged; lookups
 * go through GetLocalizedText. Set the packs location first, since an empty location makes the
 * path relative to the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Elrenex.Core.Log;

namespace Elrenex.Core.Localization.Runtime
{
    /// <summary>
    /// Holds the texts of the loaded language pack: a JSON object of key to text in
    /// &lt;packs location&gt;/&lt;culture&gt;.json. Loading a pack tells every LocalizedTextMeshPro.
    /// </summary>
    public class LocalizationManager
    {
        private static LocalizationManager _instance;
        /// <summary>
        /// Created on first access and kept for the rest of the run.
        /// </summary>
        public static LocalizationManager Instance => _instance ??= new LocalizationManager();

        public event Action<CultureCodes> OnLanguageChanged;

        public CultureCodes CurrentLanguage { get; private set; } = CultureCodes.en_US;
        private string _packsLocation = string.Empty;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public void SetLocalizationPacksLocation(string location)
        {
            _packsLocation = location ?? string.Empty;
        }

        public void LoadLanguagePack(CultureCodes cultureCode)
        {
            // The file name is the enum member's name, so CultureCodes.en_US reads en_US.json.
            var path = Path.Combine(_packsLocation, cultureCode + ".json");
            if (File.Exists(path))
            {
                try
                {
                    // A file holding just null deserializes to null and is replaced by an empty
                    // dictionary.
                    _texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
                }
                catch (System.Exception e)
                {
                    // A bad file leaves an empty pack rather than the previous one, so every key
                    // then shows as itself.
                    LogHelper.LogError($"[LocalizationManager] Bad language pack {path}: {e.Message}");
                    _texts = new Dictionary<string, string>();
                }
            }
            else
            {
                LogHelper.LogWarning($"[LocalizationManager] No language pack at {path}");
                _texts = new Dictionary<string, string>();
            }

            // The language switches and the event fires even when the pack was missing or bad, so
            // subscribers refresh to raw keys.
            CurrentLanguage = cultureCode;
            OnLanguageChanged?.Invoke(cultureCode);
        }

        /// <summary>
        /// The pack's text for key, formatted with args; the key itself when the pack lacks it.
        /// </summary>
        public string GetLocalizedText(string key, params object[] args)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            var text = _texts.TryGetValue(key, out var value) ? value : key;
            if (args == null || args.Length == 0) return text;
            try
            {
                // "Score {0}" with args 3 gives "Score 3"; a text such as "{1}" with one argument
                // throws FormatException, and the unformatted text is returned.
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
