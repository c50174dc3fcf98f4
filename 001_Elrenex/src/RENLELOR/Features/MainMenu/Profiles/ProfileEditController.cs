/*
 * Validates and submits the edit form for the signed-in user's profile. On enable and on reset it
 * fetches the latest profile and puts it into the edit view model. Nickname and country changes
 * arrive as view model property changes, while year, month and day come from dropdown listeners;
 * each change updates the invalid flags and the Save button's interactable state. Saving re-checks
 * the fields, requires an age of at least 13 from the view model's birthdate, then sends
 * _profileDataNewest with birthday and gender reformatted for the request. Afterwards it restores
 * them and reports the outcome through OnProfileDataChanged and a timed popup.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UIUtil;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Service.Avatar;
using TORREBEX.UI.Management;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI.Components;
using RENLELOR.Example;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    public partial class ProfileEditController : MonoBehaviour
    {
        [Header("Reference Components")]
        [SerializeField]
        private ProfileEditViewModel _profileEditViewModel;

        [Header("Data Config")]
        [SerializeField]
        private CountryListSO _countryListSoData;

        [Header("UI Elements")]
        [SerializeField]
        private TMP_InputField _inputFieldNickName;
        
        [SerializeField]
        private TMP_Dropdown countryDropdown;
        
        [SerializeField]
        private UniversalTMPDropDownTypes universalCalendarDay;
        [SerializeField]
        private TMP_Dropdown dropdownMonth;
        [SerializeField]
        private TMP_Dropdown dropdownYear;
        [SerializeField]
        private Transform popupParent;
        [SerializeField]
        private Sprite tickSprite;

        [SerializeField]
        private Button _btnSave;

        [Inject]
        private ProfileServiceClient _profileServiceClient;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private ScreenManager _screenManager;

        /// <summary>
        /// Latest profile returned by the server and the object sent on save; it stays null until
        /// the first fetch completes.
        /// </summary>
        private ProfileData _profileDataNewest;
        /// <summary>
        /// Taken from the universalCalendarDay component and possibly null, so every day listener
        /// and check guards against it.
        /// </summary>
        private TMP_Dropdown _dropdownDay;

        public event Action<bool, ProfileData> OnProfileDataChanged;

        private void Awake()
        {
            _dropdownDay = universalCalendarDay?.GetComponent<TMP_Dropdown>();
           
            _profileEditViewModel.OnSave += ProfileEditViewModelOnOnSave;
            _profileEditViewModel.OnReset += ProfileEditViewModelOnReset;
            _profileEditViewModel.PropertyChanged += OnViewModelPropertyChanged;
            
            // Options are replaced by the country list; country index -1 means nothing is selected
            // and counts as invalid.
            if (countryDropdown != null && _countryListSoData != null)
            {
                countryDropdown.ClearOptions();
                countryDropdown.AddOptions(_countryListSoData.countries);
            }

            dropdownMonth?.onValueChanged.AddListener(OnMonthDropdownChanged);
            dropdownYear?.onValueChanged.AddListener(OnYearDropdownChanged);
            _dropdownDay?.onValueChanged.AddListener(OnDayDropdownChanged);
            
            // Runs before any profile is loaded, so Save starts disabled unless the current values
            // already pass every check.
            UpdateSaveButtonState();
        }
        
        private void Start()
        {
            // Removing before adding keeps a single listener when both OnEnable and Start run on
            // first activation.
            _inputFieldNickName.onSelect.RemoveListener(OnNickNameSelected);
            _inputFieldNickName.onSelect.AddListener(OnNickNameSelected);
        }
        
        private void OnEnable()
        {
            GetNewestProfileData();
            _inputFieldNickName.onSelect.RemoveListener(OnNickNameSelected);
            _inputFieldNickName.onSelect.AddListener(OnNickNameSelected);
        }
        private void OnDisable()
        {
            _inputFieldNickName.onSelect.RemoveListener(OnNickNameSelected);
        }
        
        private void OnDestroy()
        {
            _profileEditViewModel.OnSave -= ProfileEditViewModelOnOnSave;
            _profileEditViewModel.OnReset -= ProfileEditViewModelOnReset;
            _profileEditViewModel.PropertyChanged -= OnViewModelPropertyChanged;

            dropdownMonth?.onValueChanged.RemoveListener(OnMonthDropdownChanged);
            dropdownYear?.onValueChanged.RemoveListener(OnYearDropdownChanged);
            _dropdownDay?.onValueChanged.RemoveListener(OnDayDropdownChanged);
        }
        
        private void OnNickNameSelected(string value)
        {
            _screenManager.ShowKeyboardScreen(_inputFieldNickName, KeyboardScreen.TypeKeyboard.Normal);
        }

        private void ProfileEditViewModelOnReset()
        {
            GetNewestProfileData();
        }
        
        private async void GetNewestProfileData()
        {
            // Not awaited by its callers; a null result leaves the view model and the button
            // untouched.
            var data = await _profileServiceClient.GetProfile();
            _profileDataNewest = data;
            if(_profileDataNewest == null)
                return;
            _profileEditViewModel.SetData(_profileDataNewest);
            UpdateSaveButtonState();
        }
        
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_profileEditViewModel.NickName):
                    // The invalid flags drive the field errors in the view model, and the button
                    // is then recomputed from all fields.
                    _profileEditViewModel.IsInValidNickName = !IsValidNickname(_profileEditViewModel.NickName);
                    UpdateSaveButtonState();
                    break;
                case nameof(_profileEditViewModel.Country):
                    _profileEditViewModel.IsInValidCountry = !IsValidCountry(_profileEditViewModel.Country);
                    UpdateSaveButtonState(); 
                    break;
            }
        }
        private void OnYearDropdownChanged(int value)
        {
            // A year change can invalidate the month or day already chosen; for example, switching
            // to the current year turns a later month into a future one, so both are re-checked.
            if (dropdownMonth != null && dropdownMonth.value >= 0)
            {
                var monthBeingValidated = !IsValidMonthAlone(dropdownMonth.value);
                _profileEditViewModel.IsInValidMonth = monthBeingValidated;
            }
            if (_dropdownDay != null && _dropdownDay.value >= 0)
            {
                var dayBeingValidated = !IsValidDayAlone(_dropdownDay.value);
                _profileEditViewModel.IsInValidDay = dayBeingValidated;
            }
            UpdateSaveButtonState();
        }
        private void OnMonthDropdownChanged(int value)
        {
            // A negative index is not flagged as an error, but Save still stays disabled because
            // IsValidMonthAlone rejects it.
            var monthBeingValidated = value >= 0 && !IsValidMonthAlone(value);
            _profileEditViewModel.IsInValidMonth = monthBeingValidated;
            if (_dropdownDay != null && _dropdownDay.value >= 0)
            {
                var dayBeingValidated = !IsValidDayAlone(_dropdownDay.value);
                _profileEditViewModel.IsInValidDay = dayBeingValidated;
            }
            UpdateSaveButtonState();
        }
        private void OnDayDropdownChanged(int value)
        {
            var dayBeingValidated = value >= 0 && !IsValidDayAlone(value);
            _profileEditViewModel.IsInValidDay = dayBeingValidated;
            UpdateSaveButtonState();
        }

        private void UpdateSaveButtonState()
        {
            // Missing dropdowns pass -1, which each check rejects, so Save is enabled only when
            // every field is present and valid.
            var isNicknameValid = IsValidNickname(_profileEditViewModel.NickName);
            var isCountryValid = IsValidCountry(_profileEditViewModel.Country);
            var isYearValid = IsValidYearAlone(dropdownYear != null ? dropdownYear.value : -1);
            var isMonthValid = IsValidMonthAlone(dropdownMonth != null ? dropdownMonth.value : -1);
            var isDayValid = IsValidDayAlone(_dropdownDay != null ? _dropdownDay.value : -1);
            var canSave = isNicknameValid && isCountryValid && isYearValid && isMonthValid && isDayValid;

            if (_btnSave != null)
            {
                _btnSave.interactable = canSave;
            }
        }

        private async void ProfileEditViewModelOnOnSave(ProfileData changedProfileData)
        {
            // Re-checks nickname, month and day; if any check fails, saving stops without a popup
            // and the flags show the errors.
            _profileEditViewModel.IsInValidNickName = !IsValidNickname(changedProfileData.NickName);
            _profileEditViewModel.IsInValidMonth = !IsValidMonthAlone(dropdownMonth != null ? dropdownMonth.value : -1);
            _profileEditViewModel.IsInValidDay = !IsValidDayAlone(_dropdownDay != null ? _dropdownDay.value : -1);
            if (_profileEditViewModel.IsInValidNickName || 
                _profileEditViewModel.IsInValidDay || 
                _profileEditViewModel.IsInValidMonth)
                return;
            
            // The age check reads the view model's Birthdate string, not the dropdown values.
            if (!MeetAgeRequirement())
            {
                await _popupManager.ShowWithDuration<AlertPopup>(popupParent, true, new PopupConfig
                {
                    Message = "Age Requirement,This application is restricted to users aged 13 and older. Users under 13 are not permitted to access this service",
                    Duration = 5f,
                    Color = new Color32(226, 55, 56, 255),
                    Icon = tickSprite
                });
                return;
            }
            UpdateProfile();
            return;

            // A local async method that is not awaited, so the save handler returns as soon as the
            // request starts.
            async void UpdateProfile()
            {
                // Example: "05-03-2001" is sent as "2001-03-05"; strings that fail to parse are
                // sent unchanged.
                var orgBirthday = _profileDataNewest.Birthday;
                if (!string.IsNullOrEmpty(orgBirthday))
                {
                    var success = DateTime.TryParseExact(orgBirthday, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt);
                    if (success)
                    {
                        _profileDataNewest.Birthday = dt.ToString("yyyy-MM-dd");
                    }
                }
                
                var orgGender = _profileDataNewest.Gender;
                // Gender is upper-cased only for the request.
                _profileDataNewest.Gender = orgGender?.ToUpper();
                
                var result = await _profileServiceClient.UpdateProfile(_profileDataNewest);
                
                // Both fields are restored whatever the outcome, so the local copy keeps its
                // display format.
                _profileDataNewest.Birthday = orgBirthday;
                _profileDataNewest.Gender = orgGender;
                
                // A null or empty response string counts as failure.
                if (string.IsNullOrEmpty(result))
                {
                    OnProfileDataChanged?.Invoke(false, _profileDataNewest);
                    await _popupManager.ShowWithDuration<AlertPopup>(popupParent, true, new PopupConfig
                    {
                        Message = "Profile updated failed",
                        Duration = 5f,
                        Color = new Color32(226, 55, 56, 255),
                        Icon = tickSprite
                    });
                    return;
                }

                var profileUpdatedResult =
                    JsonConvert.DeserializeObject<Elrenex.Shared.Datas.ApiResponse<ProfileData>>(result);
                // Only a response that deserializes with IsSuccess true counts as success; a null
                // result goes to the failure branch.
                if (profileUpdatedResult is { IsSuccess: true })
                {
                    // The edit panel is hidden before listeners run and the popup shows.
                    gameObject.SetActive(false);
                    OnProfileDataChanged?.Invoke(true, _profileDataNewest);
                    await _popupManager.ShowWithDuration<AlertPopup>(popupParent, true, new PopupConfig
                    {
                        Message = "Profile updated successfully",
                        Duration = 5f,
                        Color = new Color32(0, 171, 85, 255),
                        Icon = tickSprite
                    });
                }
                else
                {
                    // The server's error text is shown when present, otherwise a generic message.
                    var error = profileUpdatedResult?.Error?.ToString() ?? "Profile updated failed";
                    OnProfileDataChanged?.Invoke(false, _profileDataNewest);
                    await _popupManager.ShowWithDuration<AlertPopup>(popupParent, true, new PopupConfig
                    {
                        Message = error,
                        Duration = 5f,
                        Color = new Color32(226, 55, 56, 255),
                        Icon = tickSprite
                    });
                }
            }
        }

        private bool IsValidCountry(int country)
        {
            return !(country == -1);
        }
        
        private bool IsValidYearAlone(int dropdownValue)
        {
            // An index outside the option list, or a missing year dropdown, is invalid; otherwise
            // the option text must parse as a year from 1900 to the current year.
            if (dropdownValue < 0 || dropdownYear == null || dropdownValue >= dropdownYear.options.Count)
            {
                return false;
            }

            var yearString = dropdownYear.options[dropdownValue].text;
            if (!int.TryParse(yearString, out var year))
            {
                return false;
            }
            // Allow years from 1900 up to the current year
            return year >= 1900 && year <= DateTime.Now.Year;
        }
        
        private bool IsValidMonthAlone(int dropdownValue)
        {
            if (dropdownValue < 0) return false;

            // Index 0 is January; if the selected year is the current year, a month after the
            // current one is rejected.
            var monthNumber = dropdownValue + 1;
            if (monthNumber < 1 || monthNumber > 12) return false;

            if (dropdownYear != null && dropdownYear.value >= 0 && dropdownYear.value < dropdownYear.options.Count)
            {
                if (int.TryParse(dropdownYear.options[dropdownYear.value].text, out var selectedYear))
                {
                    if (selectedYear == DateTime.Now.Year && monthNumber > DateTime.Now.Month)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool IsValidDayAlone(int dropdownValue)
        {
            if (dropdownValue < 0) return false;

            // The day index plus one is compared with the length of the selected month; for
            // example, February in a non-leap year has 28 days, so index 28 (day 29) fails.
            var dayNumber = dropdownValue + 1;
            var monthNumberValue = (dropdownMonth != null && dropdownMonth.value >= 0) ? (dropdownMonth.value + 1) : 0;
            var yearValueForValidation = 0;

            if (dropdownYear != null && dropdownYear.value >= 0 && dropdownYear.value < dropdownYear.options.Count)
            {
                int.TryParse(dropdownYear.options[dropdownYear.value].text, out yearValueForValidation);
            }

            // With a month and a parsed year, the real month length applies and a later day of the
            // current month is rejected; DaysInMonth throws on an out-of-range year, which the
            // catch turns into invalid.
            if (monthNumberValue >= 1 && monthNumberValue <= 12 && yearValueForValidation > 0)
            {
                try
                {
                    var daysInActualMonth = DateTime.DaysInMonth(yearValueForValidation, monthNumberValue);
                    if (dayNumber < 1 || dayNumber > daysInActualMonth) return false;

                    var now = DateTime.Now;
                    if (yearValueForValidation == now.Year && monthNumberValue == now.Month && dayNumber > now.Day)
                    {
                        return false;
                    }
                }
                catch { return false; }
            }
            else if (monthNumberValue >= 1 && monthNumberValue <= 12)
            {
                try
                {
                    // Without a year, the current year's month length is used, so February 29
                    // passes only in a leap current year.
                    var daysInActualMonth = DateTime.DaysInMonth(DateTime.Now.Year, monthNumberValue);
                    if (dayNumber < 1 || dayNumber > daysInActualMonth) return false;
                }
                catch { return false; }
            }
            else
            {
                // With no month selected, any day from 1 to 31 passes.
                if (dayNumber < 1 || dayNumber > 31) return false;
            }
            return true;
        }
        
        private bool MeetAgeRequirement()
        {
            // An empty birthdate fails the check, so the age popup appears.
            if (string.IsNullOrEmpty(_profileEditViewModel.Birthdate))
            {
                return false;
            }

            // Both year-first and day-first dash formats are accepted, and impossible dates fail
            // to parse.
            var formats = new[] { "yyyy-MM-dd", "dd-MM-yyyy" };
            if (!DateTime.TryParseExact(_profileEditViewModel.Birthdate, formats,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var birthDate))
            {
                // Invalid date format or date does not exist
                UnityEngine.Debug.LogWarning("[CreateProfileScreenController] Invalid date format or date does not exist.");
                return false;
            }

            // Age is the difference in years, reduced by one if this year's birthday hasn't come
            // yet; for example, someone who turns 13 later this year gets 12 and is rejected.
            int age = DateTime.Today.Year - birthDate.Year;
            if (birthDate.Date > DateTime.Today.AddYears(-age)) age--;

            if (age < 13)
            {
                UnityEngine.Debug.Log("[CreateProfileScreenController] User's age is under 13.");
                return false;
            }

            return true;
        }
    }
}
