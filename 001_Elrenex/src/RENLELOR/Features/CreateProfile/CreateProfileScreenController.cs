/*
 * Runs the create-profile form, which collects a nickname, a country index and a birthdate picked
 * from three dropdowns. Each field is checked as it changes, and the save button is enabled only
 * while every check passes. Saving checks for a minimum age of 13 and then runs a chain of steps:
 * it creates the profile on the server, selects the first featured avatar, writes that avatar into
 * the profile, requests the default world and waits for a server change before tearing the screens
 * down. _isResetting mutes view-model validation while the form clears. _profileCreated carries
 * the server's profile from the create step to the update step. _serverChangedHandler keeps a
 * single server-change subscription.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using static Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts.KeyboardScreen;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using RENLELOR;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.Popups;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.GameState;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Utils;
using UnityEngine;
using UnityEngine.UI;
using UIUtil;
using VContainer;
using VContainer.Unity;
using RENLELOR.Features.Screens;
using TMPro;
using UnityEngine.InputSystem;

namespace RENLELOR.Features.CreateProfile
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public partial class CreateProfileScreenController : MonoBehaviour
    {
        /// <summary>
        /// The view model is the form's data holder: it raises OnSave, OnReset and PropertyChanged,
        /// and it stores the birthdate string and the validation flags this controller writes.
        /// </summary>
        [Header("Reference Components")]
        [SerializeField] private ProfileEditViewModel _profileEditViewModel;
        /// <summary>
        /// Awake fills countryDropdown from this list, so the view model's Country index is also
        /// the option index whose text is sent as Nation.
        /// </summary>
        [Header("Data Config")]
        [SerializeField] private CountryListSO _countryListSoData;
        [Header("UI Elements")]
        [SerializeField] private TMP_Dropdown countryDropdown;
        [SerializeField] private TMP_InputField _inputFieldNickName;
        /// <summary>
        /// Rebuilds the day options for a given month and year; SetCurrentDateFromRegion calls it
        /// before choosing a day so the day index fits that month.
        /// </summary>
        [SerializeField] private UniversalTMPDropDownTypes universalCalendarDay;
        [SerializeField] private TMP_Dropdown dropdownDay;
        [SerializeField] private TMP_Dropdown dropdownMonth;
        /// <summary>
        /// Year options hold year text, and validation and the birthdate both parse that text, so
        /// an option that is not a number fails year validation.
        /// </summary>
        [SerializeField] private TMP_Dropdown dropdownYear;
        [SerializeField] private Button _btnBackToSignIn;
        [SerializeField] private Button _btnSave;
        
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private PopupManager _popupManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private ClientRunner _clientRunner;
        
        /// <summary>
        /// Filled with the server's reply in CreateNewProfile, then given the avatar id and
        /// thumbnail and sent back in UpdateAvatarToProfile.
        /// </summary>
        private ProfileData _profileCreated;
        /// <summary>
        /// Kept so the one server-change subscription can be removed before a new one is added and
        /// after it has fired.
        /// </summary>
        private Action<bool> _serverChangedHandler;
        /// <summary>
        /// True only while ProfileEditViewModelOnReset runs, so OnViewModelPropertyChanged skips
        /// revalidation while the view model is cleared.
        /// </summary>
        private bool _isResetting;
        
        private void Awake()
        {
            // These view-model handlers are removed again in OnDestroy.
            _profileEditViewModel.OnSave += ProfileEditViewModelOnOnSave;
            _profileEditViewModel.OnReset += ProfileEditViewModelOnReset;
            _profileEditViewModel.PropertyChanged += OnViewModelPropertyChanged;
            
            // Inisialisasi country dropdown
            if (countryDropdown != null && _countryListSoData != null)
            {
                // The options are replaced rather than appended, so the option indices match the
                // country list's indices.
                countryDropdown.ClearOptions();
                countryDropdown.AddOptions(_countryListSoData.countries);
            }
            
            // Selecting the nickname field opens the on-screen keyboard bound to that field.
            _inputFieldNickName.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_inputFieldNickName, TypeKeyboard.Normal);
            });
            
            // Initialize calendar days when year/month changes
            dropdownDay?.onValueChanged.AddListener(OnDayDropdownChanged);
            dropdownMonth?.onValueChanged.AddListener(OnMonthDropdownChanged);
            dropdownYear?.onValueChanged.AddListener(OnYearDropdownChanged);
            
            // Opens the keyboard for the nickname half a second after Awake, without waiting for
            // the field to be selected.
            StartCoroutine(ShowKeyboardDelayed());
            _btnBackToSignIn.onClick.AddListener(OnClickBackToSignInScreen);
            
            // Update save button state
            UpdateSaveButtonState();
        }
        
        /// <summary>
        /// Runs on every enable, so the date dropdowns move back to today's date each time the
        /// screen is shown.
        /// </summary>
        private void OnEnable()
        {
            // Tunggu 1 frame untuk memastikan semua Awake() sudah selesai
            StartCoroutine(SetCurrentDateOnNextFrame());
        }
        
        private IEnumerator SetCurrentDateOnNextFrame()
        {
            // Tunggu 1 frame
            yield return null;
            
            // Set tanggal sekarang berdasarkan region OS
            SetCurrentDateFromRegion();
        }

        /// <summary>
        /// Mengatur tanggal ke tanggal sekarang berdasarkan region OS Quest
        /// </summary>
        private void SetCurrentDateFromRegion()
        {
            // Menggunakan DateTime.Now yang sudah mengikuti system settings OS
            // DateTime.Now secara otomatis menggunakan timezone dan culture dari system settings
            DateTime now = System.DateTime.Now;
            
            int currentDay = now.Day;
            int currentMonth = now.Month; // Month adalah 1-based (1-12)
            int currentYear = now.Year;

            // Set Year dropdown terlebih dahulu (mempengaruhi calculasi calendar)
            if (dropdownYear != null && dropdownYear.options.Count > 0)
            {
                // Years are matched by their text; if the current year is not listed, the year
                // dropdown keeps its previous selection.
                int yearIndex = dropdownYear.options.FindIndex(o => o.text == currentYear.ToString());
                if (yearIndex >= 0)
                {
                    // Assigning value raises onValueChanged when the index changes, so
                    // OnYearDropdownChanged revalidates and rebuilds the birthdate here. The same
                    // holds for the month and day assignments below. Today's date passes all three
                    // field checks, so the save button can be enabled with it, while
                    // MeetAgeRequirement rejects it at save time.
                    dropdownYear.value = yearIndex;
                }
            }

            // Set Month dropdown
            if (dropdownMonth != null)
            {
                dropdownMonth.value = currentMonth - 1; // Dropdown 0-based
            }

            // Update calendar untuk menampilkan days sesuai bulan/tahun yang dipilih
            universalCalendarDay?.SetDays(currentMonth, currentYear);

            // Sekarang set Day dropdown (setelah calendar di-update)
            if (dropdownDay != null)
            {
                // Setelah SetDays, dropdown sudah update dengan days yang benar
                dropdownDay.value = currentDay - 1; // Dropdown 0-based
            }
        }
        
        private void OnClickBackToSignInScreen()
        {
            ShowLoginScreen();
        }

        /// <summary>
        /// Hides the keyboard and this screen, then logs out. Because the method is async void,
        /// OnClickBackToSignInScreen returns without waiting for it.
        /// </summary>
        private async void ShowLoginScreen()
        {
            
            _screenManager.HideUIKeyboardScreen();
            await _screenManager.Hide<CreateProfileScreen>();
            _clientRunner.Logout(true);
        }
        
        IEnumerator ShowKeyboardDelayed()
        {
            yield return new WaitForSeconds(0.5f);
            
            _screenManager.ShowKeyboardScreen(_inputFieldNickName, TypeKeyboard.Normal);
        }
        
        /// <summary>
        /// Finds the child "Text Area/Placeholder" of the field and switches its
        /// LocalizedTextMeshPro to the given custom key. A missing placeholder or a missing
        /// component is only logged, and the field is left as it was.
        /// </summary>
        void SetPlaceholderLocalization(TMP_InputField inputField, string localizationKey)
        {
            // 1. Pastikan Input Field tidak null
            if (inputField == null)
            {
                Debug.LogError("Input Field is NULL for key: " + localizationKey);
                return;
            }
    
            // 2. Temukan GameObject Placeholder di dalam hierarki Input Field
            Transform placeholderTransform = inputField.transform.Find("Text Area").Find("Placeholder");
    
            // 3. Periksa apakah placeholder ditemukan
            if (placeholderTransform != null)
            {
                // 4. Temukan dan dapatkan komponen LocalizedTextMeshPro
                LocalizedTextMeshPro localizedText = placeholderTransform.GetComponent<LocalizedTextMeshPro>();
        
                if (localizedText != null)
                {
                    // 5. Konfigurasi komponen lokalisasi secara dinamis
                    localizedText.UseCustomKey = true;           // Gunakan kunci kustom
                    localizedText.LocalizationKey = localizationKey; // Atur kunci yang benar
            
                    Debug.Log($"Set key '{localizationKey}' for placeholder of {inputField.name}.");
                }
                else
                {
                    Debug.LogError($"LocalizedTextMeshPro component not found on {KEY_LANG_NICKNAME} child of {inputField.name}.");
                }
            }
            else
            {
                Debug.LogError($"Child GameObject named '{KEY_LANG_NICKNAME}' not found for {inputField.name}.");
            }
        }
        
        /// <summary>
        /// The dropdown listeners still run when their values change here, because only
        /// OnViewModelPropertyChanged checks _isResetting. The save button is recomputed after the
        /// flag is cleared, and its state then comes from the dropdown values that remain.
        /// </summary>
        private void ProfileEditViewModelOnReset()
        {
            // Tandai bahwa kita sedang dalam proses reset untuk mencegah event mengganggu
            _isResetting = true;
            
            try
            {
                Constant.SetIsAutoLogin(false);

                // Set ke -1 sebagai placeholder (no selection) untuk semua dropdown
                if (dropdownDay != null)
                {
                    dropdownDay.value = -1;
                }

                if (dropdownMonth != null)
                {
                    dropdownMonth.value = -1;
                }
                
                if (dropdownYear != null)
                {
                    dropdownYear.value = -1;
                }

                // Reset dropdown menggunakan RefreshShownValue
                dropdownDay?.RefreshShownValue();
                dropdownMonth?.RefreshShownValue();
                dropdownYear?.RefreshShownValue();
                
                // Reset View Model terakhir untuk menghindari event trigger berulang
                ProfileData profileData = new ProfileData
                {
                    NickName = string.Empty,
                    Gender = string.Empty,
                    Nation = string.Empty,
                    Birthday = string.Empty
                };
                _profileEditViewModel.SetData(profileData);

                // Reset validation flags
                _profileEditViewModel.IsInValidNickName = false;
            }
            finally
            {
                // Pastikan flag di-reset bahkan jika ada exception
                _isResetting = false;
            }
            
            // Update save button state (di luar try-finally agar tidak di-reset sebelum dipakai)
            UpdateSaveButtonState();
        }

        /// <summary>
        /// Removes the view-model handlers and the dropdown listeners added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            _profileEditViewModel.OnSave -= ProfileEditViewModelOnOnSave;
            _profileEditViewModel.OnReset -= ProfileEditViewModelOnReset;
            _profileEditViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            
            // Removal of the lambda listener
            _inputFieldNickName.onSelect.RemoveListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_inputFieldNickName, TypeKeyboard.Normal);
            });
            
            // Unsubscribe dropdown events
            dropdownDay?.onValueChanged.RemoveListener(OnDayDropdownChanged);
            dropdownMonth?.onValueChanged.RemoveListener(OnMonthDropdownChanged);
            dropdownYear?.onValueChanged.RemoveListener(OnYearDropdownChanged);
        }

        /// <summary>
        /// A value below zero clears the year's error flag, but the save button stays off because
        /// IsValidYearAlone rejects -1. Month and day are checked again because both checks read
        /// the year. Example: if the current month is May, choosing the current year makes an
        /// August already selected invalid.
        /// </summary>
        private void OnYearDropdownChanged(int value)
        {
            // Update validation hanya untuk field Year
            if (value >= 0)
            {
                _profileEditViewModel.IsInValidYear = !IsValidYearAlone(value);
            }
            else
            {
                _profileEditViewModel.IsInValidYear = false;
            }
            
            // Month dan Day juga perlu di-revalidate karena perubahan tahun bisa mempengaruhi
            // terutama untuk tahun ke-13 dari tahun sekarang (tanggal dalam bulan yang sama)
            if (dropdownMonth.value >= 0)
            {
                _profileEditViewModel.IsInValidMonth = !IsValidMonthAlone(dropdownMonth.value);
            }
            
            if (dropdownDay.value >= 0)
            {
                _profileEditViewModel.IsInValidDay = !IsValidDayAlone(dropdownDay.value);
            }
            
            UpdateBirthdateFromDropdowns();
            UpdateSaveButtonState();
        }

        /// <summary>
        /// Day is checked again because the number of days depends on the month. Example: day 31
        /// becomes invalid when the month changes to April.
        /// </summary>
        private void OnMonthDropdownChanged(int value)
        {
            // Update validation hanya untuk field Month
            if (value >= 0)
            {
                _profileEditViewModel.IsInValidMonth = !IsValidMonthAlone(value);
            }
            else
            {
                _profileEditViewModel.IsInValidMonth = false;
            }
            
            // Day juga perlu di-revalidate karena perubahan Month bisa mempengaruhi
            if (dropdownDay.value >= 0)
            {
                _profileEditViewModel.IsInValidDay = !IsValidDayAlone(dropdownDay.value);
            }
            
            UpdateBirthdateFromDropdowns();
            UpdateSaveButtonState();
        }

        private void OnDayDropdownChanged(int value)
        {
            // Update validation hanya untuk field Day
            if (value >= 0)
            {
                _profileEditViewModel.IsInValidDay = !IsValidDayAlone(value);
            }
            else
            {
                _profileEditViewModel.IsInValidDay = false;
            }
            
            // Update Birthdate dan save button
            UpdateBirthdateFromDropdowns();
            UpdateSaveButtonState();
        }

        /// <summary>
        /// Example: day index 4, month index 0 and year text "2001" give "05-01-2001". The string
        /// is built even for a day that does not exist, such as "31-02-2001". Such a birthdate then
        /// fails parsing in MeetAgeRequirement and CreateNewProfile. If any dropdown has no
        /// selection, Birthdate becomes empty.
        /// </summary>
        private void UpdateBirthdateFromDropdowns()
        {
            if (dropdownDay.value >= 0 && dropdownMonth.value >= 0 && 
                dropdownYear.value >= 0 && dropdownYear.value < dropdownYear.options.Count)
            {
                int day = dropdownDay.value + 1;
                int month = dropdownMonth.value + 1;
                string yearText = dropdownYear.options[dropdownYear.value].text;
        
                string birthdate = $"{day:00}-{month:00}-{yearText}";
                _profileEditViewModel.Birthdate = birthdate;
            }
            else
            {
                _profileEditViewModel.Birthdate = string.Empty;
            }
        }
        
        /// <summary>
        /// Only NickName and Country are handled here; Country is an int option index, and -1 means
        /// nothing is chosen.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Jangan trigger event jika sedang dalam proses reset
            if (_isResetting)
                return;

            switch (e.PropertyName)
            {
                case nameof(ProfileEditViewModel.NickName):
                    _profileEditViewModel.IsInValidNickName = !IsValidNickname(_profileEditViewModel.NickName);
                    UpdateSaveButtonState();
                    break;
                case nameof(ProfileEditViewModel.Country):
                    _profileEditViewModel.IsInValidCountry = !IsValidCountry(_profileEditViewModel.Country);
                    UpdateSaveButtonState();
                    break;
                // Year, Month, dan Day tidak di-handle di sini
                // karena divalidasi di OnDayDropdownChanged, OnMonthDropdownChanged, OnYearDropdownChanged
            }
        }
        
        /// <summary>
        /// Reads the dropdown values directly rather than the view model's error flags. A null
        /// dropdown counts as -1 and so disables the button.
        /// </summary>
        private void UpdateSaveButtonState()
        {
            // Save button enabled jika semua validasi valid
            bool nicknameValid = IsValidNickname(_profileEditViewModel.NickName);
            bool countryValid = IsValidCountry(_profileEditViewModel.Country);
            bool yearValid = IsValidYearAlone(dropdownYear != null ? dropdownYear.value : -1);
            bool monthValid = IsValidMonthAlone(dropdownMonth != null ? dropdownMonth.value : -1);
            bool dayValid = IsValidDayAlone(dropdownDay != null ? dropdownDay.value : -1);
            
            // Semua validasi harus valid
            bool canSave = nicknameValid && countryValid && yearValid && monthValid && dayValid;
            
            if (_btnSave != null)
            {
                _btnSave.interactable = canSave;
            }
        }
        
        /// <summary>
        /// The age check runs first; if it fails, only the dialog appears. Otherwise the loading
        /// popup is parented to this transform and CreateNewProfile starts without being awaited.
        /// Later steps in the chain hide the popup on their failure paths.
        /// </summary>
        private async void ProfileEditViewModelOnOnSave(ProfileData changedProfileData)
        {
            if (!MeetAgeRequirement())
            {
                ShowAgeRequirementDialog("Age Requirement",
                    "This application is restricted to users aged 13 and older. Users under 13 are not permitted to access this service.");
                return;
            }
            
            await _popupManager.Show<LoadingPopup>(transform);
            _screenManager.HideUIKeyboardScreen();
            CreateNewProfile();
        }

        private async void ShowAgeRequirementDialog(string title, string message)
        {                        
            var config = new Features.Screens.AlertDialogScreenConfig()
            {
                Type = RENLELOR.Features.Screens.AlertType.Warning,
                Message = message,
                CustomTitle = title,
                CustomButtonText = "Back"
            };

            var screenData = new global::TORREBEX.UI.ScreenConfig()
                .GetBuilder()
                .WithData(config) 
                .WithScale(Vector3.one * 0.0008f)
                .Build();

            
            // The dialog is shown and then turned to face the camera.
            var screen = await _screenManager.Show<RENLELOR.Features.Screens.AlertDialogScreen>(false, screenData);
            _screenManager.DisplayUIFacingCamera(screen.gameObject);
        }
        
        /// <summary>
        /// Example: a Birthdate of "05-01-2001" is sent as "2001-01-05". If parsing fails, Birthday
        /// is sent as an empty string. A null Gender is sent as "MALE"; any other value is
        /// uppercased. Nation is the text of the option at the Country index, not the index itself.
        /// </summary>
        private async void CreateNewProfile()
        {
            string birthdayIso = string.Empty;
            
            // Ganti format
            if (!string.IsNullOrWhiteSpace(_profileEditViewModel.Birthdate))
            {
                // Parse format DD-MM-YYYY dan convert ke ISO
                DateTime parsedDate;
                if (DateTime.TryParseExact(
                        _profileEditViewModel.Birthdate, 
                        "dd-MM-yyyy", 
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, 
                        out parsedDate))
                {
                    // Convert ke format ISO yyyy-MM-dd
                    birthdayIso = parsedDate.ToString("yyyy-MM-dd");
                }
            }
            
            ProfileDataBase profileCreateRequestForm = new ProfileDataBase
            {
                NickName = _profileEditViewModel.NickName,
                Gender = _profileEditViewModel.Gender?.ToUpper() ?? "MALE", // MALE | FEMALE
                Nation = countryDropdown.options[_profileEditViewModel.Country].text,
                Birthday = birthdayIso // DateOnly
            };    
            
            var result = await _profileServiceClient.CreateNewProfileAsync(profileCreateRequestForm);
            
            // Success needs both status code 200 and a Status other than "error". On success the
            // loading popup stays up while the avatar steps run. On failure the popup is hidden
            // and a notification is shown with Duration 5.
            if (result.StatusCode == 200 && result.Status != "error")
            {
                await _screenManager.Hide<CreateProfileScreen>();
                
                _profileCreated = result.Data;
                
                GetAvailableAvatar();
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
                await _popupManager.ShowWithDuration<NotificationPopup>(transform, true, new PopupConfig 
                {
                    Message = "Creating new profile failed. Please try again!",
                    Duration = 5
                });
            }
            
        }

        private async void GetAvailableAvatar()
        {
            var avatars = await _elrenexApi.AvatarServiceClient.GetFeatureAvatars(1,1);

            // Only the first returned avatar is used. An empty result removes the loading popup
            // and ends the flow.
            if (avatars.Count > 0)
            {
                var isSelectAvatar = await _elrenexApi.AvatarServiceClient.SelectAvatarAsync(avatars[0]);

                // If selection fails, the popup is hidden and the flow stops, with the profile
                // already created on the server and no avatar attached to it.
                if (isSelectAvatar)
                {
                    Debug.Log("[CreateProfile] Get Available Avatar successfully!");
                    UpdateAvatarToProfile(avatars[0]);
                }
                else
                {
                    await _popupManager.Hide<LoadingPopup>();
                    Debug.LogError("[CreateProfile] Get Available Avatar Failed! pls try again!");
                }
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
                Debug.LogError("[CreateProfile] No available avatar found!");
            }
        }

        /// <summary>
        /// The avatar needs at least one version, because the thumbnail is taken from versions[0].
        /// Only a Status of "error" counts as failure here; the status code is not read.
        /// </summary>
        private async void UpdateAvatarToProfile(AvatarVersionsResponse avatarVersions)
        {
            if (this._profileCreated is null)
            {
                Debug.LogError("[CreateProfile] Get Avatar Failed! Please try again!");
                return;
            }
            
            this._profileCreated.AvatarId = avatarVersions.id;
            this._profileCreated.Thumbnail = avatarVersions.versions[0].thumbnailUrl;

            var result = await _profileServiceClient.UpdateProfileAsync(this._profileCreated);

            if (result.Status.Equals("error"))
            {
                Debug.LogError("[CreateProfile] Failed to update avatar to profile!");
                await _popupManager.Hide<LoadingPopup>();
                return;
            }

            // The loading popup is removed here after the update succeeds. On an "error" status
            // it is removed before the method returns.
            await _popupManager.Hide<LoadingPopup>();
            
            // The order here is: show the loading screen without awaiting it, request the default
            // world, then store the avatar and profile and subscribe the handler, which captures
            // the updated profile.
            ShowLoadingScreen();
            
            _joinWorldRequester.JoinDefaultWorld();
            
            // Removing any earlier handler first keeps at most one subscription if this method
            // runs more than once.
            if(_serverChangedHandler != null) ClientRunner.OnServerChanged -= _serverChangedHandler;
            _clientDataStorage.CurrentAvatar = avatarVersions;
            _clientDataStorage.SetProfile(result.Data);
            _serverChangedHandler = (bool isChanged) => OnListenerServerChanged(isChanged,result.Data);
            ClientRunner.OnServerChanged += _serverChangedHandler;
        }

        /// <summary>
        /// Acts on the first OnServerChanged call, whatever bool it carries. It hides the loading
        /// screen, destroys this screen and then unsubscribes, so it runs once.
        /// </summary>
        async void OnListenerServerChanged(bool isChanged, ProfileData resultData)
        {
            await _screenManager.Hide<LoadingScreen>();       
            await _screenManager.Destroy<CreateProfileScreen>();
            
            ClientRunner.OnServerChanged -= _serverChangedHandler;
            _serverChangedHandler = null;
        }
        
        private async void ShowLoadingScreen()
        {
            var screenData = new global::TORREBEX.UI.ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();
            // The loading screen receives the welcome string as its data and is scaled like the
            // alert dialog.
            await _screenManager.Show<LoadingScreen>(false, screenData);
        }
        
        // =========================== VALIDATION AREA ===========================
        
        // =========================== valided algorithm ===========================
        private bool IsValidCountry(int country)
        {
            // Country tidak kosong (tidak sama dengan -1 yang merupakan invalid selection)
            return country != -1;
        }
        
        /// <summary>
        /// Validasi tahun saja (untuk dropdown Year)
        /// </summary>
        private bool IsValidYearAlone(int dropdownValue)
        {
            // Index dropdown harus valid
            if (dropdownValue < 0 || dropdownYear == null || dropdownValue >= dropdownYear.options.Count)
                return false;

            // Examples: "1899" fails, the current year passes, and next year fails.
            if (!int.TryParse(dropdownYear.options[dropdownValue].text, out int yearChosen))
                return false;
            
            // Validasi: tahun minimum 1900
            if (yearChosen < 1900)
                return false;
            
            // Validasi: tahun tidak boleh melebihi tahun sekarang
            int currentYear = System.DateTime.Now.Year;
            if (yearChosen > currentYear)
                return false;

            return true;
        }
        
        /// <summary>
        /// Validasi bulan saja (untuk dropdown Month)
        /// </summary>
        private bool IsValidMonthAlone(int dropdownValue)
        {
            // Month tidak boleh -1 (no selection)
            if (dropdownValue < 0)
                return false;

            // Month tidak bisa lebih dari 12
            int monthChosen = dropdownValue + 1;
            // monthChosen is already at least 1 here, so only indices of 12 or more fail this
            // test.
            if (monthChosen < 1 || monthChosen > 12)
                return false;
            
            // Validasi: jika tahun adalah tahun sekarang, bulan tidak boleh melewati bulan sekarang
            if (dropdownYear != null && dropdownYear.value >= 0 && dropdownYear.value < dropdownYear.options.Count)
            {
                if (int.TryParse(dropdownYear.options[dropdownYear.value].text, out int yearChosen))
                {
                    int currentYear = System.DateTime.Now.Year;
                    if (yearChosen == currentYear)
                    {
                        int currentMonth = System.DateTime.Now.Month;
                        // Example: if the current month is May, index 5 (June) in the current year
                        // is invalid.
                        if (monthChosen > currentMonth)
                            return false;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Validasi hari saja (untuk dropdown Day)
        /// </summary>
        private bool IsValidDayAlone(int dropdownValue)
        {
            // Day tidak boleh -1 (no selection)
            if (dropdownValue < 0)
                return false;

            // Day tidak bisa lebih dari jumlah days
            int dayChosen = dropdownValue + 1;
            
            // Get year dan month untuk validasi days
            int monthChosen = dropdownMonth != null && dropdownMonth.value >= 0 ? dropdownMonth.value + 1 : 0;
            // Stays 0 when the year has no selection or its text does not parse, because TryParse
            // writes 0 on failure.
            int yearChosen = 0;
            
            if (dropdownYear != null && dropdownYear.value >= 0 && dropdownYear.value < dropdownYear.options.Count)
            {
                int.TryParse(dropdownYear.options[dropdownYear.value].text, out yearChosen);
            }
            
            // Hitung jumlah days dalam bulan tersebut
            if (monthChosen >= 1 && monthChosen <= 12 && yearChosen > 0)
            {
                try
                {
                    // Example: February has 29 days in a leap year, so index 29 (day 30) fails,
                    // and index 28 (day 29) fails in other years.
                    int daysInMonth = DateTime.DaysInMonth(yearChosen, monthChosen);
                    if (dayChosen < 1 || dayChosen > daysInMonth)
                        return false;
                    
                    // Validasi: jika year dan month adalah sekarang, day tidak boleh melewati hari sekarang
                    DateTime now = DateTime.Now;
                    if (yearChosen == now.Year && monthChosen == now.Month && dayChosen > now.Day)
                        return false;
                }
                catch
                {
                    // DaysInMonth throws for a year above 9999; such a year makes the day invalid.
                    return false;
                }
            }
            else
            {
                // Fallback ke max 31 jika month atau year belum dipilih
                if (monthChosen >= 1 && monthChosen <= 12)
                {
                    // Month valid tapi year belum → gunakan tahun sekarang untuk hitung days
                    try
                    {
                        // With a month but no usable year, the current year's length is used.
                        // Example: day 29 of February passes only in a leap year.
                        int daysInMonth = DateTime.DaysInMonth(System.DateTime.Now.Year, monthChosen);
                        if (dayChosen < 1 || dayChosen > daysInMonth)
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else if (dayChosen < 1 || dayChosen > 31)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Validasi usia minimum 13 tahun untuk user anak-anak
        /// </summary>
        private bool MeetAgeRequirement()
        {
            // Gunakan Birthdate yang sudah di-build dari dropdown
            if (string.IsNullOrEmpty(_profileEditViewModel.Birthdate))
                return false;

            // Parse tanggal dengan berbagai format kemungkinan
            string[] dateFormats = new[] { "yyyy-MM-dd", "dd-MM-yyyy" };
            DateTime birthdate;
            
            // Birthdate built from the dropdowns is "dd-MM-yyyy". A day that does not exist, such
            // as the 31st of February, fails parsing and counts as not meeting the age
            // requirement.
            if (!DateTime.TryParseExact(_profileEditViewModel.Birthdate, dateFormats, 
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out birthdate))
            {
                Debug.LogWarning("[CreateProfileScreenController] Invalid date format or date does not exist.");
                return false;
            }

            // Subtracts one when this year's birthday has not come yet. Example: born 13 years ago
            // tomorrow gives a year difference of 13, but shifting today back 13 years lands
            // before the birthdate, so age becomes 12 and the check fails.
            int age = DateTime.Today.Year - birthdate.Year;
            if (birthdate.Date > DateTime.Today.AddYears(-age))
                age--;

            // Di bawah 13 tahun = tidak allowed
            if (age < 13)
            {
                Debug.Log($"[CreateProfileScreenController] User's age is under 13.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appears only in the error logs of SetPlaceholderLocalization.
        /// </summary>
        private string KEY_LANG_NICKNAME = "NickNamePlaceholder";
    }
}
