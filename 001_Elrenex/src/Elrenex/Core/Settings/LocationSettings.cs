/*
 * Stores the user's language, country and time zone in serialized enum fields behind Set-based
 * properties; GlobalSettingsManager saves, loads and resets them per user.
 */
using Elrenex.Core.Localization.Runtime;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's language, country and time zone.
    /// </summary>
    public class LocationSettings : SettingsBase<LocationSettings>
    {
        [SerializeField, JsonProperty] private CultureCodes _language = CultureCodes.en_US;
        /// <summary>
        /// Country and time zone have no initializer, so a fresh asset holds their enums' zero
        /// value.
        /// </summary>
        [SerializeField, JsonProperty] private CountryType _country;
        [SerializeField, JsonProperty] private TimezoneType _timezone;

        public CultureCodes Language { get => _language; set => Set(ref _language, value); }
        public CountryType Country { get => _country; set => Set(ref _country, value); }
        public TimezoneType Timezone { get => _timezone; set => Set(ref _timezone, value); }
    }
}
