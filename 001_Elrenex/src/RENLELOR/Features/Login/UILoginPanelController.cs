/*
 * Runs the login panel: email/password sign-in with optional per-email lockout, a device-code tab
 * that shows a six-character code and waits on a websocket for an "auth_success" message, guest
 * login, and auto login when the panel is enabled. Every successful path ends in OnLoginSuccess,
 * which stores the token, opens an authorized websocket, fades the panel out and then calls
 * GetProfileDetail. GetProfileDetail either opens profile creation or checks or picks an avatar
 * before joining the user home. _profileCreated carries the fetched profile into
 * UpdateAvatarToProfile, _serverChangedHandler holds at most one ClientRunner.OnServerChanged
 * subscription, and _cts lets the code request be cancelled. Unity calls Awake, then OnEnable,
 * then Start on first activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Api.AuthService;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Core.Settings;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.WebSocket;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.Popups;
using RENLELOR.Features.CreateProfile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Constant = Elrenex.Shared.Utils.Constant;
using Vector3 = UnityEngine.Vector3;
using WebSocketManager = Elrenex.Shared.WebSocket.WebSocketManager;

namespace RENLELOR.Features.Login
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class UILoginPanelController : MonoBehaviour
    {
        [Header("Login Email Reference")]
        [SerializeField] private Toggle _emailTabToggle;
        [SerializeField] private Toggle _codeTabToggle;
        [SerializeField] private GameObject _emailTab;
        [SerializeField] private GameObject _codeTab;
        [SerializeField] private Button _btnSignIn;
        [SerializeField] private Button _btnForgotPass;
        [SerializeField] private Button _btnSignUp;
        [SerializeField] private Button _btnGetNewCode;
        [SerializeField] private Button _btnLoginAsGuess;

        [SerializeField] private Sprite _spriteBtnSignInHignlight;
        [SerializeField] private Sprite _spriteBtnSignInDark;
        [SerializeField] private Sprite _validInputSprite;
        [SerializeField] private Sprite _invalidInputSprite;
        /// <summary>
        /// Defaults used by Start: the email field falls back to _emailLoginTest when PlayerPrefs
        /// has no "email" key, and the password field is always filled with _passLoginTest.
        /// </summary>
        private string _emailLoginTest = "";
        private string _passLoginTest="";



        [SerializeField] private TMP_InputField _emailInputField; // Input Email
        [SerializeField] private TMP_InputField _passInputField; // Input Pass
        [SerializeField] private TextMeshProUGUI _tmpMessageSignIn; // Text show messages error
        [SerializeField] private Toggle _toggleHideShowPass;


        private Color _validTextColor = Color.white; // Color text valid
        private Color _invalidTextColor = Color.red; // Color text invalid

        /// <summary>
        /// Keys are the raw email text as typed, so case or spacing differences count as separate
        /// emails. The tuple holds the failure count, the Time.time at which a lock ends, and the
        /// lock flag. Entries are reset but never removed.
        /// </summary>
        private Dictionary<string, (int attempts, float lockEndTime, bool isLocked)> _loginAttemptsByEmail = new(); // Track attempts and lock status per email

        private string _currentEmail = ""; // Current email in input field
        /// <summary>
        /// Returned by HandleLoginAttempt while a lock is active; the five minutes match the
        /// 300-second lock it sets. This text is not passed through localization.
        /// </summary>
        private string _loginManyFailedSMS = "Too many failed attempts. Please wait 5 minutes before trying again";

        [Header("Login Code Reference")]
        [SerializeField] private TextMeshProUGUI[] _codeTexts; // Text 6 ô code
        [SerializeField] private TextMeshProUGUI _tmpTimeCodeLoad; // Thời gian còn lại
        [SerializeField] private TextMeshProUGUI _tmpMessageLoading; // Thông báo đang load
        [SerializeField] private TextMeshProUGUI _txtVersion; // Show version of game

        [Header("Auto Login Reference")]
        [SerializeField] private GameObject[] _goNeedHiddenWhenAutoLogin;
        [SerializeField] private TextMeshProUGUI _tmpAutoLoginMessage; // Text show message when auto login



        [Header("Toggle Config language")]
        [SerializeField] private Toggle _enLangToggle;
        [SerializeField] private Toggle _viLangToggle;

        private CultureCodes _tempCultureCode;

        /// <summary>
        /// True while the email tab is current. Tab toggles flip it before SwitchTabs starts, and
        /// the tween callback reads it to decide whether the outgoing tab still has to be hidden.
        /// </summary>
        private bool _isEmailLogin;

        /// <summary>
        /// Not cached: each read asks the global settings manager again.
        /// </summary>
        private LocationSettings _locationSetting
        {
            get
            {
                return _globalSettingManager.GetLocationSettings();
            }
        }

        /// <summary>
        /// Filled lazily by GetBGWindow; a failed lookup leaves it null, so the search runs again
        /// on the next call.
        /// </summary>
        private RectTransform _cachedBGWindow;

        /// <summary>
        /// Set in Start and null if the GameObject has no CanvasGroup; the fade-out handlers check
        /// for null before using it.
        /// </summary>
        private CanvasGroup _loginScreenCanvasGroup;

        [Inject] private GlobalSettingsManager _globalSettingManager;
        [Inject] private PanelManager _panelManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private WebSocketManager _webSocketManager;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ClientRunner _clientRunner;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private UserHomeLoader _userHomeLoader;

        #region SignUp Panel

        private CanvasGroup _emailCanvasGroup;
        private CanvasGroup _codeCanvasGroup;
        private RectTransform _emailRect;
        private RectTransform _codeRect;
        private Vector2 _emailStartPos;
        private Vector2 _codeStartPos;
        /// <summary>
        /// Set by SwitchTabs and cleared when the incoming tab finishes sliding, so tab toggles
        /// during the 0.3 second animation do not switch tabs, though they still recolor their
        /// labels.
        /// </summary>
        private bool _isSwitching;

        #endregion

        #region New Get Code
        /// <summary>
        /// Created again by each LoadCode, cancelled by CancelRequest and disposed in OnDisable.
        /// </summary>
        private CancellationTokenSource _cts;

        #endregion

        private TextMeshProUGUI _txtLabelEmailTabToggle;
        private TextMeshProUGUI _txtLabelCodeTabToggle;

        // Add this field to track if input was invalid
        private bool _inputsWereInvalid = false;

        public event Action<TokenResponse> OnTokenReceived;
        /// <summary>
        /// Filled by GetProfileDetail from the fetched profile. UpdateAvatarToProfile writes the
        /// avatar id and thumbnail into it and sends it back, and it refuses to run while this is
        /// still null.
        /// </summary>
        private ProfileData _profileCreated;


        /// <summary>
        /// Show login or hide when entering game by code.
        /// </summary>
        private void CheckUILogo()
        {
            EnableLogo(true); // only active logo on panel login panel appear.
        }

        [SerializeField] private GameObject _goLogo; // Logo of the game
        public void EnableLogo(bool active)
        {
            if (_goLogo != null)
                _goLogo.SetActive(active);
        }

        #region Need to optimize
        private void OnEnable()
        {
            // Clears both fields before the async auto-login check starts. On first activation
            // Start runs after this and restores the saved email. When the panel is enabled again
            // later, Start does not run, so the fields stay empty.
            RefreshFormInputFields();
            CheckCurrentLoginSessionForAutoLogin();

            CheckUILogo();
        }

        private void RefreshFormInputFields()
        {
            _emailInputField.text = string.Empty;
            _passInputField.text = string.Empty;
        }

        private void Awake()
        {
            // Passing true masks the password whatever the toggle's initial isOn value is; the
            // listener only reacts to later changes.
            _toggleHideShowPass.onValueChanged.AddListener(OnChangeValHideAndShowPass);
            OnChangeValHideAndShowPass(true);
        }

        /// <summary>
        /// Callback called when player change state toggle hide or show password.
        /// </summary>
        /// <param name="isHide"> Is player want to hide password or show password</param>
        private void OnChangeValHideAndShowPass(bool isHide)
        {
            //Toggle = hide password
            //"Off" gameObject is button hidden password on the left
            //"On" gameObject is button show password on the right
            _passInputField.contentType = (isHide ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard);
            // Redraws the displayed text so the switch between masked and plain text shows at once
            // instead of waiting for the next edit.
            _passInputField.ForceLabelUpdate();
        }

        #endregion

        #region Login

        private void Start()
        {
            // May be null; the fade-out handlers log an error instead of fading when it is.
            _loginScreenCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            _txtVersion.text = "V." + Application.version;

            _btnForgotPass.onClick.AddListener(OnClickShowForgotPasswordPanel);
            _btnSignUp.onClick.AddListener(OnClickShowSignUpPanel);
            _btnSignIn.onClick.AddListener(OnClickSignIn);
            _btnLoginAsGuess.onClick.AddListener(StartLoginAsGuest);

            // Add event OnValueChanged Labels Toggle.
            SetupConfigForAnimateTabLogin();

            // Add event Input Fields.
            _emailInputField.onSelect.AddListener(_ => {
                // Selecting either field opens the in-game keyboard screen bound to that field in
                // normal mode.
                _screenManager.ShowKeyboardScreen(_emailInputField, KeyboardScreen.TypeKeyboard.Normal);
            });
            // Email edits go through the lockout check in OnEmailInputChanged, and password edits
            // go through OnInputSignInValueChanged. Both end in UpdateButtonState.
            _emailInputField.onValueChanged.AddListener(OnEmailInputChanged);

            _passInputField.onValueChanged.AddListener(OnInputSignInValueChanged);
            _passInputField.onSelect.AddListener(_ => {
                _screenManager.ShowKeyboardScreen(_passInputField, KeyboardScreen.TypeKeyboard.Normal);
            });
            // Sets the initial button state. Assigning the field text below raises onValueChanged
            // again, so the email handler and button state run once more with the restored values.
            UpdateButtonState();

            _btnGetNewCode.onClick.AddListener(OnClickGetNewCode);

            _emailInputField.text = PlayerPrefs.GetString("email", _emailLoginTest);
            // Makes sure no password is kept in PlayerPrefs; only the email is saved for the next
            // launch.
            PlayerPrefs.DeleteKey("password");
            _passInputField.text = _passLoginTest;

            // Uses SetIsOnWithoutNotify and adds the listeners afterwards, so showing the saved
            // language does not reload a language pack. Any language other than en_US selects the
            // vi toggle.
            if (_locationSetting.Language == CultureCodes.en_US)
            {
                _enLangToggle.SetIsOnWithoutNotify(true);
            }else
            {
                _viLangToggle.SetIsOnWithoutNotify(true);
            }
            _enLangToggle.onValueChanged.AddListener(OnChangeENLanguage);
            _viLangToggle.onValueChanged.AddListener(OnChangeVILanguage);
        }

        /// <summary>
        /// Only the toggle that turns on loads its pack; the paired off event does nothing.
        /// </summary>
        private void OnChangeVILanguage(bool isChange)
        {
            if (isChange)
                LocalizationManager.Instance.LoadLanguagePack(CultureCodes.vi_VN);
        }
        private void OnChangeENLanguage(bool isChange)
        {
            if (isChange)
                LocalizationManager.Instance.LoadLanguagePack(CultureCodes.en_US);
        }

        /// <summary>
        /// Email InputField on Value Changed event trigger.
        /// </summary>
        /// <param name="newEmail">New value (text) of InputField</param>
        private void OnEmailInputChanged(string newEmail)
        {
            // If current and new email are not same, we will reset counter login attempt of current email (if it has locked, it can't directly to reset)
            if (_currentEmail != newEmail)
            {
                // Remembering the last value means the lockout state is re-evaluated only when the
                // text really changes.
                _currentEmail = newEmail;
                if (_restrictLoginAttempts)
                {
                    // With incrementAttempt false this call never counts a failure. It either
                    // reports a lock that is still running or clears one that has expired. For
                    // example, if an email is locked at Time.time 100 until 400, typing it at 250
                    // shows the lock message, and typing it at 450 resets the entry to zero.
                    var (isLocked, lockMessage) = HandleLoginAttempt(newEmail, false);
                    if (isLocked)
                    {
                        _tmpMessageSignIn.text = lockMessage;
                        _tmpMessageSignIn.gameObject.SetActive(true);

                        SetInputFieldState(_emailInputField, false);
                        SetInputFieldState(_passInputField, false);

                        _inputsWereInvalid = true;
                    }
                    else
                    {
                        _tmpMessageSignIn.gameObject.SetActive(false);

                        SetInputFieldState(_emailInputField, true);
                        SetInputFieldState(_passInputField, true);

                        _inputsWereInvalid = false;
                    }
                }
                else
                {
                    _tmpMessageSignIn.gameObject.SetActive(false);

                    SetInputFieldState(_emailInputField, true);
                    SetInputFieldState(_passInputField, true);

                    _inputsWereInvalid = false;
                }
            }

            // Runs on every change, including when the text matches _currentEmail.
            UpdateButtonState();
        }

        /// <summary>
        /// Lets the sign-in flow be triggered from the component's context menu in the inspector.
        /// </summary>
        [ContextMenu(nameof(TestClickLogin))]
        public void TestClickLogin()
        {
            OnClickSignIn();
        }

        /// <summary>
        /// Shows the loading popup, rejects inputs that are too short before any network call, then
        /// requests a token. Success hands over to OnLoginSuccess. Failure marks both fields
        /// invalid and shows either the lock message or the server error.
        /// </summary>
        private async void OnClickSignIn()
        {
            //Logging in with email and password
            #region With email and password

            ShowLoginLoading(); // Show loading login

            var email = _emailInputField.text;
            var pass = _passInputField.text;

            // Each value needs at least four characters: "abc" is rejected and "abcd" passes.
            // UpdateButtonState only requires the fields to be non-empty, so this is the stricter
            // check.
            var isValidEmailInputLength = (email.Length > 3);
            var isValidPassInputLength = (pass.Length > 3);

            // Invalid email input field length
            if (!isValidEmailInputLength || !isValidPassInputLength)
            {
                if (_restrictLoginAttempts)
                {

                    // A too-short input counts as a failed attempt. The message shown is whatever
                    // HandleLoginAttempt returns: the account-invalid text, or the lock text on
                    // the fifth failure.
                    var (isEmailLocked, lockMessageEmail) = HandleLoginAttempt(email, true);
                    SetInputFieldState(_emailInputField, false); // Set email InputField is invalid
                    SetInputFieldState(_passInputField, false); // Set pass InputField is invalid
                    _inputsWereInvalid = true;
                    _tmpMessageSignIn.text = lockMessageEmail;
                    _tmpMessageSignIn.gameObject.SetActive(true);
                }
                else
                {
                    SetInputFieldState(_emailInputField, false);
                    SetInputFieldState(_passInputField, false);
                    _inputsWereInvalid = true;
                    _tmpMessageSignIn.text = StringLoginPanelMessage.AccountInvalid;
                    _tmpMessageSignIn.gameObject.SetActive(true);
                }

                ShowLoginLoading(false);
                return;
            }

            // Uses the "password" grant string. Success is judged only by a non-empty token; the
            // error is read only when the token is empty.
            var (token, error) = await _elrenexApi.FetchTokenRequestAsync(email, pass, "password", 2, false);
            if (!string.IsNullOrEmpty(token)) // Login success
            {
                // Resets this email's counter, which also clears a lock that is still running.
                if (_restrictLoginAttempts)
                {
                    // Login success => reset the counter login attempt for current email
                    HandleLoginAttempt(email, false, true);
                }

                // Save data (Email) to check auto login next time open app.
                PlayerPrefs.SetString("email", _emailInputField.text);
                PlayerPrefs.DeleteKey("password");

                // Deactivate is error state
                SetInputFieldState(_emailInputField, true);
                SetInputFieldState(_passInputField, true);
                _inputsWereInvalid = false;
                _tmpMessageSignIn.gameObject.SetActive(false);

                // Not awaited, and the early return skips the hide at the end of this method.
                // OnLoginSuccess hides the loading popup itself after the websocket connect
                // finishes.
                OnLoginSuccess(token);
                return;
            }
            else // Some error
            {
                Debug.LogError($"[OnClickSignIn] Login failed: {error}");
                // Show message with invalid email and password

                if (_restrictLoginAttempts)
                {
                    // Counts the failure. The fifth consecutive failure replaces the server error
                    // with the lock message.
                    var (isLocked, messLocked) = HandleLoginAttempt(email, true);
                    
                    SetInputFieldState(_emailInputField, false);
                    SetInputFieldState(_passInputField, false);
                    _inputsWereInvalid = true;
                    _tmpMessageSignIn.text = isLocked ? messLocked : error;
                    _tmpMessageSignIn.gameObject.SetActive(true);
                }
                else
                {
                    SetInputFieldState(_emailInputField, false);
                    SetInputFieldState(_passInputField, false);
                    _inputsWereInvalid = true;
                    _tmpMessageSignIn.text = error;
                    _tmpMessageSignIn.gameObject.SetActive(true);
                }
            }
            #endregion


            // Only reached on the failed-token path, because both the short-input path and the
            // success path return earlier.
            ShowLoginLoading(false); // Hide loading login
        }


        /// <summary>
        /// Controls all attempt tracking. While false, HandleLoginAttempt is never called and the
        /// dictionary stays empty.
        /// </summary>
        private bool _restrictLoginAttempts = false;

        /// <summary>
        /// Handle attempt login.
        /// </summary>
        /// <param name="email">Email login</param>
        /// <param name="incrementAttempt">Increase value counter of current email login attempt</param>
        /// <param name="resetOnSuccess">Reset value counter of current email login attempt</param>
        /// <returns></returns>
        private (bool isLocked, string lockMessage) HandleLoginAttempt(string email, bool incrementAttempt,
            bool resetOnSuccess = false)
        {
            // Init counter attempt login and is locked state
            if (!_loginAttemptsByEmail.ContainsKey(email))
                _loginAttemptsByEmail[email] = (0, 0f, false);

            // Creates the entry first if it is missing, so this read always succeeds.
            var (attempts, lockEndTime, isLocked) = _loginAttemptsByEmail[email];

            // Reset counter attempt login if success login
            if (resetOnSuccess)
            {
                // The reset is checked before the lock, so a successful login clears even a lock
                // that is still active.
                _loginAttemptsByEmail[email] = (0, 0f, false);
                return (false, "");
            }

            // Check if this email was locked login
            if (isLocked && Time.time < lockEndTime)
            {
                // If continue to click button "login" when this email is locked => message show "Login too many times. Please wait 5 minutes before login the next time"
                return (true, _loginManyFailedSMS);
            }

            // An expired lock is cleared and this call is not counted, even when incrementAttempt
            // is true. The count starts again from zero on the next failure.
            if (isLocked && Time.time >= lockEndTime)
            {
                _loginAttemptsByEmail[email] = (0, 0f, false);
                return (false, "");
            }

            // Increase counter login attempt
            if (incrementAttempt)
            {
                // Failures 1 to 4 store (n, 0, false) and return the account-invalid text. The
                // fifth stores a lock ending at Time.time + 300 and returns the lock message.
                attempts++;

                // Attempt = 5 => Lock login and show message
                if (attempts >= 5)
                {
                    // Lock for 5 minute for current email
                    _loginAttemptsByEmail[email] = (attempts, Time.time + 300f, true);
                    return (true, _loginManyFailedSMS);
                }

                _loginAttemptsByEmail[email] = (attempts, 0f, false);
                return (false, StringLoginPanelMessage.AccountInvalid);
            }

            // Reached when incrementAttempt is false and no lock applies, so the caller gets an
            // empty message.
            return (false, "");
        }

        /// <summary>
        /// Async void, so callers continue before the popup has finished showing or hiding. The
        /// popup is shown under this panel's transform.
        /// </summary>
        private async void ShowLoginLoading(bool isShow = true)
        {
            if (isShow)
                await _popupManager.Show<LoadingPopup>(transform);
            else
                await _popupManager.Hide<LoadingPopup>();
        }

        /// <summary>
        /// Sets the auto-login flag that CheckCurrentLoginSessionForAutoLogin reads on the next
        /// enable. It stores the token with an empty second argument and waits for the websocket
        /// connect, whose failure is only logged. It then hides the loading popup and fades the
        /// panel out over 0.25 seconds before GetProfileDetail runs.
        /// </summary>
        private async void OnLoginSuccess(string token)
        {
            Constant.SetIsAutoLogin(true);
            // Clears the stored nickname, so ShowAutoLoginMessage shows no name unless something
            // else writes it later.
            PlayerPrefs.SetString("nickName", string.Empty);
            _clientDataStorage.SetUserAccessToken(token,"");
            await ConnectWebSocketWithToken(token);

            // Play tween animation and show main menu when loading token & connect websocket is completed.
            ShowLoginLoading(false);

            if (_loginScreenCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }

            _loginScreenCanvasGroup.DOFade(0, 0.25f).OnComplete(GetProfileDetail);
        }

        public async void GetProfileDetail()
        {
            // Hides the login screen and starts the loading screen without waiting for it. The
            // loading screen stays up until OnListenerServerChanged or the create-profile path
            // hides it.
            await _screenManager.Hide<LoginScreen>();
            ShowLoadingScreen();

            try
            {
                var myProfile = await _profileServiceClient.GetProfileAsync();

                // CHeck if profile is empty
                if (myProfile.Data == null && myProfile.StatusCode == 404 && myProfile.Status.Equals("error"))
                {
                    await _screenManager.Hide<LoadingScreen>();
                    ShowCreateProfileScreen(); // Show create profile screen first if user's profile empty.
                    return;
                }

                // Kept so UpdateAvatarToProfile can write the avatar into this same profile
                // object.
                _profileCreated = myProfile.Data;

                if (!string.IsNullOrEmpty(_profileCreated.AvatarId))
                {
                    var requestedAvatarId = myProfile.Data.AvatarId;
                    // The result is one of three things: the same avatar, a featured replacement
                    // that GetAvailableAvatarAsync has already selected and started saving, or
                    // null.
                    _clientDataStorage.CurrentAvatar = await CheckAvailableAvatarAsync(requestedAvatarId);
                    // A featured replacement is saved and joined by UpdateAvatarToProfile.
                    if (_clientDataStorage.CurrentAvatar != null && _clientDataStorage.CurrentAvatar.id != requestedAvatarId)
                    {
                        // For example, if the profile asks for avatar "a1", the lookup falls back
                        // and returns "b2". The ids differ, so this method stops here and leaves
                        // joining the world to UpdateAvatarToProfile.
                        _clientDataStorage.SetProfile(myProfile.Data);
                        return;
                    }

                    await _screenManager.Hide<LoginScreen>();
                    // Starts joining the user home; the loading screen stays up until the
                    // server-changed event fires.
                    _userHomeLoader.JoinUserHome();

                    // Removes any earlier handler first, so only one subscription exists at a
                    // time. OnListenerServerChanged removes this handler again after the first
                    // event.
                    if (_serverChangedHandler != null)
                    {
                        ClientRunner.OnServerChanged -= _serverChangedHandler;
                    }
                    _clientDataStorage.SetProfile(myProfile.Data);
                    // The event passes a bool, which the lambda ignores.
                    _serverChangedHandler = _ => OnListenerServerChanged();
                    ClientRunner.OnServerChanged += _serverChangedHandler;
                }
                else
                {
                    // If the profile has no avatar, the first featured avatar is selected, and
                    // GetAvailableAvatarAsync starts the profile update and the world join. If
                    // none can be selected, null is stored and nothing else happens here.
                    _clientDataStorage.CurrentAvatar = await GetAvailableAvatarAsync();
                }

            }
            catch (UnityWebRequestException ex)
            {
                Debug.LogError($"[CreateProfile] API call failed: {ex.Message}");
                ShowCreateProfileScreen();
            }
        }

        /// <summary>
        /// Runs on the first server change after a join. It hides both screens and then
        /// unsubscribes itself, so later server changes do not reach it.
        /// </summary>
        private async void OnListenerServerChanged()
        {
            // Join in world success,
            await _screenManager.Hide<LoadingScreen>();
            await _screenManager.Hide<LoginScreen>();
            ClientRunner.OnServerChanged -= _serverChangedHandler;
            _serverChangedHandler = null;
        }

        /// <summary>
        /// True from the start of GenerateNewCode until LoadCode ends. Because LoadCode also waits
        /// for the countdown, this stays true for the code's whole lifetime.
        /// </summary>
        private bool _isGeneratingCode;

        private Action<bool> _serverChangedHandler;

        /// <summary>
        /// Shows the loading screen without waiting for it, using a builder config with a welcome
        /// data string and a fixed uniform scale.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            var configOnLoad = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();

            await _screenManager.Show<LoadingScreen>(false, configOnLoad);
        }

        /// <summary>
        /// Hides the login screen first, then shows the create-profile screen and turns it to face
        /// the camera.
        /// </summary>
        private async void ShowCreateProfileScreen()
        {
            await _screenManager.Hide<LoginScreen>();
            var configOnLoad = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the MainMenuScreen!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();

            var screen = await _screenManager.Show<CreateProfileScreen>(false, configOnLoad);
            _screenManager.DisplayUIFacingCamera(screen.gameObject);
        }

        /// <summary>
        /// Picks the first featured avatar, selects it, and starts UpdateAvatarToProfile without
        /// waiting for it. Returns null when the list is null or empty, or when the selection
        /// fails.
        /// </summary>
        private async Task<AvatarVersionsResponse> GetAvailableAvatarAsync()
        {
            // Get list available avatar.
            List<AvatarVersionsResponse> availableAvatars = await _elrenexApi.AvatarServiceClient.GetFeatureAvatars();
            if (availableAvatars == null || availableAvatars.Count == 0)
            {
                Debug.LogError("[CreateProfile] No available avatars found");
                return null;
            }

            // Choose the first avatar
            bool selectSuccess = await _elrenexApi.AvatarServiceClient.SelectAvatarAsync(availableAvatars[0]);

            if (!selectSuccess)
            {
                Debug.LogError("[CreateProfile] Failed to select avatar");
                return null;
            }

            // Update profile profile
            UpdateAvatarToProfile(availableAvatars[0]);
            return availableAvatars[0];
        }

        /// <summary>
        /// Rules in order: an empty id returns null with no fallback. A GraphQL error whose message
        /// contains "NOT_FOUND" falls through with no result and uses the featured-avatar fallback,
        /// while any other GraphQL error returns null. A result with an empty id also uses the
        /// fallback. An empty prefab URL on the first version returns null.
        /// </summary>
        private async Task<AvatarVersionsResponse> CheckAvailableAvatarAsync(string avatarId)
        {
            AvatarVersionsResponse avatarVersions = null;
            try
            {
                if (string.IsNullOrEmpty(avatarId))
                {
                    Debug.LogError("[CreateProfile] Invalid avatar ID");
                    return null;
                }

                avatarVersions = await _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(avatarId);
            }
            catch (GraphQLException e)
            {
                Debug.LogError("GQL Exception " + e);
                if (!e.Message.Contains("NOT_FOUND"))
                {
                    return null;
                }
            }

            if (avatarVersions == null || string.IsNullOrEmpty(avatarVersions.id))
            {
                Debug.Log("[CreateProfile] Avatar not found");
                return await GetAvailableAvatarAsync();
            }
            else if (string.IsNullOrEmpty(avatarVersions.versions[0].prefabUrl))
            {
                Debug.Log("[CreateProfile] Avatar prefab URL not available");
                return null;
            }

            Debug.Log("[CreateProfile] Avatar verified successfully");
            return avatarVersions;
        }

        /// <summary>
        /// Needs _profileCreated from GetProfileDetail. It writes the avatar id and first-version
        /// thumbnail, then saves the profile. An "error" status stops here. Otherwise it hides
        /// login, shows loading, joins the user home and sets up the single server-changed
        /// subscription the same way GetProfileDetail does.
        /// </summary>
        private async void UpdateAvatarToProfile(AvatarVersionsResponse avatarVersions)
        {
            if (_profileCreated == null)
            {
                Debug.LogError("[CreateProfile] Avatar couldn't be created!");
                return;
            }

            // Add avatar id to profile.
            _profileCreated.AvatarId = avatarVersions.id;
            _profileCreated.Thumbnail = avatarVersions.versions[0].thumbnailUrl;

            var updateProfileResult = await _profileServiceClient.UpdateProfileAsync(_profileCreated);
            if (updateProfileResult.Status.Equals("error"))
            {
                Debug.LogError("[CreateProfile] Failed to update avatar to profile!");
                return;
            }

            // All done! Close the create profile screen and connect to world
            await _screenManager.Hide<LoginScreen>();
            ShowLoadingScreen();
            _userHomeLoader.JoinUserHome();

            if (_serverChangedHandler != null)
            {
                ClientRunner.OnServerChanged -= _serverChangedHandler;
            }

            _serverChangedHandler = _ => OnListenerServerChanged();
            ClientRunner.OnServerChanged += _serverChangedHandler;

            Debug.Log("[CreateProfile] Da co avatar => chuyen vao world");
        }

        #region WebSocket
        /// <summary>
        /// Call api connect WebSocket
        /// </summary>
        /// <param name="token">Loggin token</param>
        /// <returns>void</returns>
        private async Task ConnectWebSocketWithToken(string token)
        {
            LogHelper.LogWarning("[WS] Connecting to WebSocket with token.");

            bool isSuccess = await _webSocketManager.ConnectWithHandlersAsync("Authorization", "Bearer " + token);

            if (isSuccess)
            {
                LogHelper.LogWarning("[WS] WebSocket connection established successfully.");
            }
            else
            {
                LogHelper.LogError("[WS] Failed to connect to WebSocket with token.");
            }
        }
        #endregion

        #region Procedural loading world
        /// <summary>
        /// Hides the login screen, then shows the main menu and turns it toward the camera using a
        /// fixed distance argument.
        /// </summary>
        private async void ShowMainMenuScreen()
        {
            await _screenManager.Hide<LoginScreen>();
            var configOnLoad = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the MainMenuScreen!")
                .WithScale(new Vector3(0.0006f, 0.0006f, 0.0006f))
                .Build();

            var mainMenuScreen = await _screenManager.Show<MainMenuScreen>(false, configOnLoad);
            _screenManager.DisplayUIFacingCamera(mainMenuScreen.gameObject, 0.83f);
        }

        /// <summary>
        /// Starts a custom season, listens for scene loads and shows the world-loading progress
        /// screen facing the camera. ClientRunnerOnOnSceneLoaded hides the login screen once
        /// "6_IN_GAME" loads.
        /// </summary>
        private async void StartLoadingProgress()
        {
            _clientRunner.StartCustomSeason();
            ClientRunner.OnSceneLoaded += ClientRunnerOnOnSceneLoaded;


            var loadingProgressScreen = await _screenManager.Show<LoadingWorldProgressScreen>();
            _screenManager.DisplayUIFacingCamera(loadingProgressScreen.gameObject);
        }

        private async void ClientRunnerOnOnSceneLoaded(string sceneName)
        {
            if (sceneName == "6_IN_GAME")
            {
                await _screenManager.Hide<LoginScreen>();
            }
        }

        #endregion

        /// <summary>
        /// Opens the nickname panel beside this one, under the same parent, and fades it in over
        /// half a second.
        /// </summary>
        private async void ShowCreateNicknamePanel()
        {
            CreateNicknamePanel panel = await _panelManager.Show<CreateNicknamePanel>(transform.parent);
            panel.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }
        #endregion

        #region Handle logic input fields

        /// <summary>
        /// Shows valid or invalid styling through text color, background sprite and an optional
        /// child named "icon". It also turns the shared message text on when invalid and off when
        /// valid.
        /// </summary>
        private void SetInputFieldState(TMP_InputField inputField, bool isValid)
        {
            // Get image on current input field and icon in current input field (if it has icon - e.g. email input field)
            Image inputBg = inputField.GetComponent<Image>();
            Image inputIcon = inputField.transform.Find("icon")?.GetComponent<Image>();

            // Set color for input text
            inputField.textComponent.color = isValid ? _validTextColor : _invalidTextColor;

            // Every call switches the shared message, so callers set the text and activate it only
            // after both field calls; otherwise a later valid call would hide it.
            _tmpMessageSignIn.gameObject.SetActive(!isValid);

            // Change sprite if current input field has image icon (just email input field)
            if (inputBg != null)
                inputBg.sprite = isValid ? _validInputSprite : _invalidInputSprite;

            // Change color of current input field icon if it's icon is present
            if (inputIcon != null)
                inputIcon.color = isValid ? _validTextColor : _invalidTextColor;
        }

        /// <summary>
        /// Only the password field uses this handler. The first password edit after an error
        /// returns both fields to normal and hides the message.
        /// </summary>
        private void OnInputSignInValueChanged(string newValue)
        {
            // If this is the first input after an invalid input session, revert to normal state
            if (_inputsWereInvalid)
            {
                SetInputFieldState(_emailInputField, true);
                SetInputFieldState(_passInputField, true);
                _inputsWereInvalid = false;

                _tmpMessageSignIn.gameObject.SetActive(false);
            }

            UpdateButtonState();
        }

        /// <summary>
        /// Enable / Disable Button.
        /// Change color if button is enable/disable.
        /// </summary>
        private void UpdateButtonState()
        {
            // Needs only both fields to be non-empty. For example, "ab" and "c" enable the button,
            // but OnClickSignIn still rejects them as too short.
            bool isValid = !string.IsNullOrEmpty(_emailInputField.text) && !string.IsNullOrEmpty(_passInputField.text);

            _btnSignIn.interactable = isValid;

            Image btnSignImage = _btnSignIn.gameObject.GetComponent<Image>();

            // Uses a white label and the highlight sprite when enabled, and a fixed pale color
            // with the dark sprite when disabled.
            _btnSignIn.gameObject.GetComponentInChildren<TextMeshProUGUI>().color =
                isValid ? Color.white : new Color32(114, 165, 242, 255);
            btnSignImage.sprite = isValid ? _spriteBtnSignInHignlight : _spriteBtnSignInDark;
        }

        #endregion

        #region Tabs toggle
        /// <summary>
        /// Makes sure both tabs have a CanvasGroup, adding one if missing, and records each tab's
        /// anchored position as the rest position SwitchTabs slides back to. It starts with the
        /// email tab fully visible and the code tab hidden.
        /// </summary>
        private void SetupConfigForAnimateTabLogin()
        {
            _emailCanvasGroup = _emailTab.GetComponent<CanvasGroup>();
            if (_emailCanvasGroup == null)
                _emailCanvasGroup = _emailTab.AddComponent<CanvasGroup>();
            _codeCanvasGroup = _codeTab.GetComponent<CanvasGroup>();
            if (_codeCanvasGroup == null)
                _codeCanvasGroup = _codeTab.AddComponent<CanvasGroup>();

            _emailRect = _emailTab.GetComponent<RectTransform>();
            _codeRect = _codeTab.GetComponent<RectTransform>();

            _emailStartPos = _emailRect.anchoredPosition;
            _codeStartPos = _codeRect.anchoredPosition;

            _isEmailLogin = true;
            _emailCanvasGroup.alpha = 1;
            _codeCanvasGroup.alpha = 0;
            _codeTab.SetActive(false);


            _emailTabToggle.onValueChanged.AddListener(OnChangeEmailTabToggle);
            _codeTabToggle.onValueChanged.AddListener(OnChangeCodeTabToggle);
        }

        /// <summary>
        /// Always recolors the label. It switches only when moving away from the email tab and no
        /// animation is running, and then requests a fresh code.
        /// </summary>
        private void OnChangeCodeTabToggle(bool isActive)
        {
            _codeTabToggle.GetComponentInChildren<TextMeshProUGUI>().color =
                isActive ? Color.white : new Color32(114, 165, 242, 255);

            if (isActive && _isEmailLogin && !_isSwitching)
            {
                _isEmailLogin = false;
                // With offset -40, the email tab slides from its rest x to x-40 while the code tab
                // starts at x+40 and slides into place.
                SwitchTabs(_emailTab, _codeTab, _emailCanvasGroup, _codeCanvasGroup, _emailRect, _codeRect, _emailStartPos, _codeStartPos, -40);
                GenerateNewCode();
            }
        }

        private void OnChangeEmailTabToggle(bool isActive)
        {
            if (_txtLabelEmailTabToggle == null)
            {
                _txtLabelEmailTabToggle = _emailTabToggle.GetComponentInChildren<TextMeshProUGUI>();
            }

            _emailTabToggle.GetComponentInChildren<TextMeshProUGUI>().color =
                isActive ? Color.white : new Color32(114, 165, 242, 255);

            // Switching back to email does not cancel the pending code request or its countdown.
            if (isActive && !_isEmailLogin && !_isSwitching)
            {
                _isEmailLogin = true;
                SwitchTabs(_codeTab, _emailTab, _codeCanvasGroup, _emailCanvasGroup, _codeRect, _emailRect, _codeStartPos, _emailStartPos, 40);
            }
        }

        /// <summary>
        /// Fades out the old tab and slides it by moveOffset over 0.3 seconds. The new tab is
        /// placed at its rest position minus moveOffset and slides into its rest position while
        /// fading in. _isSwitching clears only when the new tab's slide completes.
        /// </summary>
        private void SwitchTabs(GameObject oldTab, GameObject newTab, CanvasGroup oldCanvas, CanvasGroup newCanvas,
            RectTransform oldRect, RectTransform newRect, Vector2 oldStartPos, Vector2 newStartPos, float moveOffset)
        {
            if (_isSwitching) return;
            _isSwitching = true;

            newTab.SetActive(true);

            // Animation FadeOut immediately
            oldCanvas.DOFade(0, 0.3f);
            oldRect.DOAnchorPos(new Vector2(oldStartPos.x + moveOffset, oldStartPos.y), 0.3f)
                .OnComplete(() =>
                {
                    // && binds tighter than ||. The old tab is hidden only if it is still the
                    // inactive one when its slide ends, so a quick switch back does not hide the
                    // tab now on screen.
                    if (_isEmailLogin && oldTab == _codeTab || !_isEmailLogin && oldTab == _emailTab)
                    {
                        oldTab.SetActive(false);
                    }
                });

            newRect.anchoredPosition = new Vector2(newStartPos.x - moveOffset, newStartPos.y); // Reset position of new tab.
            newCanvas.DOFade(1, 0.3f);
            newRect.DOAnchorPos(newStartPos, 0.3f)
                .OnComplete(() => { _isSwitching = false; });
        }
        #endregion

        #region Login QR Code
        private void OnClickGetNewCode()
        {
            GenerateNewCode();
        }

        /// <summary>
        /// Ignores requests while a code is loading or counting down, so "get new code" does
        /// nothing until the countdown ends or an error occurs. StopAllCoroutines stops coroutines
        /// on this component; the Task-based countdown is not a coroutine.
        /// </summary>
        private async void GenerateNewCode()
        {
            if (_isGeneratingCode)
            {
                LogHelper.LogWarning("Code is being generated! Please waiting for a new code to finish.");
                return;
            }

            if(_elrenexApi == null)
            {
                LogHelper.LogError("Reference ElrenexApi is not assigned!");
                return;
            }

            _isGeneratingCode = true;
            StopAllCoroutines();
            await LoadCode();
        }

        /// <summary>
        /// Shows dot placeholders and the loading text, then requests device authorization with a
        /// fresh cancellation token. It fills the six code boxes and starts the websocket listener
        /// without waiting, then waits out the expiry countdown. Cancellation is only logged; other
        /// errors show an error text and cancel.
        /// </summary>
        private async Task LoadCode()
        {
            _cts = new CancellationTokenSource();

            foreach (var item in _codeTexts)
            {
                item.text = ".";
            }

            _tmpMessageLoading.gameObject.SetActive(true);
            _tmpTimeCodeLoad.gameObject.SetActive(false);

            try
            {
                DeviceAuthResponse deviceAuthResponse = await _elrenexApi.RequestDeviceAuthorizationAsync(_cts.Token);
                _tmpMessageLoading.gameObject.SetActive(false);
                _tmpTimeCodeLoad.gameObject.SetActive(true);
                var code = deviceAuthResponse.user_code;
                // For example, a six-character code fills boxes 0 to 5 one character each. A
                // five-character code shows "Code is invalid" and frees the guard straight away.
                if (code.Length != 6)
                {
                    LogHelper.LogError("Chuỗi user_code phải có đúng 6 ký tự!");

                    _tmpTimeCodeLoad.text = ("Code is invalid");
                    _isGeneratingCode = false;
                    return;
                }

                for (int i = 0; i < 6; i++)
                {
                    _codeTexts[i].text = (code[i].ToString());
                }

                // Not awaited: the countdown starts while the websocket connects.
                ConnectWebSocketAuth(deviceAuthResponse.user_code);
                await CountdownCodeExpirationTimerAsync(deviceAuthResponse.expires_in);
            }
            catch (OperationCanceledException)
            {
                LogHelper.Log("Request was canceled.");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Lỗi khi lấy mã: " + ex.Message);

                _tmpMessageLoading.gameObject.SetActive(false);
                _tmpTimeCodeLoad.gameObject.SetActive(true);
                _tmpTimeCodeLoad.text = ("Lỗi tải mã!");

                CancelRequest();
            }

            _isGeneratingCode = false;
        }

        /// <summary>
        /// Huỷ tác vụ hiện tại nếu có
        /// </summary>
        public void CancelRequest()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                try
                {
                    _cts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // Nếu đối tượng đã bị hủy thì bỏ qua lỗi
                }
            }
        }

        /// <summary>
        /// Connects with an "x-device" header holding the user code. Only "auth_success" messages
        /// are routed, and they go to HandleAuthDeviceResponse. The outcome is only logged.
        /// </summary>
        private async void ConnectWebSocketAuth(string userCode)
        {
            // Define handler for WebSocket messages
            var handlers = new Dictionary<string, Action<string>>
            {
                { "auth_success", HandleAuthDeviceResponse },
            };

            bool isSuccess = await _webSocketManager.ConnectWithHandlersAsync("x-device", userCode, handlers);

            if (isSuccess)
            {
                LogHelper.Log("Successfully connected to WebSocket");
            }
            else
            {
                LogHelper.LogError("Failed to connect to WebSocket");
            }
        }


        /// <summary>
        /// Handle api for auth by websocket (Response of SendAuthDeviceRequest).
        /// </summary>
        /// <param name="jsonMessage"></param>
        /// <returns></returns>
        private async void HandleAuthDeviceResponse(string jsonMessage)
        {
            // On success it saves the auto-login flag and device id, reads the id_token as a JWT
            // for its expiry, stores access and refresh tokens, sets the API token and calls
            // OnLoginSuccess. A malformed token or missing fields end in the catch, which only
            // logs.
            try
            {
                var response = JsonConvert.DeserializeObject<AuthDeviceResponse>(jsonMessage);
                if (response.wraperData.data.success)
                {
                    LogHelper.Log("Auth successful!");

                    // Save data about login success.
                    Constant.SetIsAutoLogin(true);
                    Constant.SetDeviceByCodeId(response.wraperData.data.deviceId);

                    // Read expiry from the token.
                    var jwtToken = new JwtSecurityTokenHandler().ReadToken(response.wraperData.data.token.id_token) as JwtSecurityToken;
                    if (jwtToken == null)
                    {
                        Debug.LogError("[FetchTokenRequestAsync] Failed to read JWT token.");
                        // An empty JwtSecurityToken has no expiry claim, so the stored Expiry
                        // becomes its ValidTo, DateTime.MinValue, converted to local time.
                        jwtToken = new JwtSecurityToken();
                    }

                    // Save token.
                    await _elrenexApi.TokenStorage.StoreAsync(new TokenInfo
                    {
                        AccessToken = response.wraperData.data.token.id_token,
                        RefreshToken = response.wraperData.data.token.refresh_token,
                        Expiry = jwtToken.ValidTo.ToLocalTime()
                    });
                    _elrenexApi.SetToken(response.wraperData.data.token.id_token);
                    
                    
                    _clientDataStorage.SetUserAccessToken(response.wraperData.data.token.id_token,response.wraperData.data.token.refresh_token);

                    // OnLoginSuccess calls SetUserAccessToken again with the same token and an
                    // empty second argument.
                    OnLoginSuccess(response.wraperData.data.token.id_token);
                }
                else
                {
                    LogHelper.LogError("Auth failed: " + response.wraperData.data.message);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Failed to process auth_device response: " + ex.Message);
            }
        }

        /// <summary>
        /// Add seconds timer for countdown and to destroy the code
        /// </summary>
        /// <param name="timeInSeconds">Time in second</param>
        /// <returns></returns>
        IEnumerator CountdownCodeExpirationTimer(float timeInSeconds)
        {
            float timeRemaining = timeInSeconds;

            while (timeRemaining > 0)
            {
                // Convert second to minutes and second.
                int minutes = Mathf.FloorToInt(timeRemaining / 60f);
                int seconds = Mathf.FloorToInt(timeRemaining % 60);

                _tmpTimeCodeLoad.text = ($"Expire in: {minutes:00}:{seconds:00}");

                yield return new WaitForSeconds(1f);
                timeRemaining -= 1;
            }

            _tmpTimeCodeLoad.text = ("00:00");
            LogHelper.Log("Mã đã hết hạn!");

            CancelRequest();
        }


        /// <summary>
        /// Updates a localized "Expire In" text once per second and stops early if the component
        /// becomes inactive or disabled. Task.Delay uses real time, so Time.timeScale does not
        /// affect it. For example, 300 seconds shows "05:00" down to "00:01", then "00:00".
        /// </summary>
        async Task CountdownCodeExpirationTimerAsync(float timeInSeconds)
        {
            float timeRemaining = timeInSeconds;

            // The loop runs while time is above zero, so a fractional value such as 90.5 gives 91
            // ticks, starting at "01:30".
            while (timeRemaining > 0 && isActiveAndEnabled)
            {
                int minutes = Mathf.FloorToInt(timeRemaining / 60f);
                int seconds = Mathf.FloorToInt(timeRemaining % 60f);

                var text = LocalizationManager.Instance.GetLocalizedText("Expire In", string.Format("{0:00}:{1:00}", minutes, seconds));

                _tmpTimeCodeLoad.text = (text);

                await Task.Delay(1000); 
                timeRemaining -= 1;
            }

            // If the panel was disabled mid-countdown, OnDisable has already cancelled and
            // disposed the source, so this is skipped.
            if (isActiveAndEnabled)
            {
                _tmpTimeCodeLoad.text = ("00:00");
                CancelRequest();
            }
        }
        #endregion

        #region Sign Up
        /// <summary>
        /// Fades this panel out over 0.25 seconds before opening sign-up, while the background
        /// window resizes to the sign-up size over 0.5 seconds at the same time.
        /// </summary>
        private void OnClickShowSignUpPanel()
        {
            if (_loginScreenCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }

            _loginScreenCanvasGroup.DOFade(0, 0.25f).OnComplete(ShowSignUpPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignUpPanelSize, 0.5f);
        }

        /// <summary>
        /// Opens the sign-up panel under the same parent as this panel and fades it in.
        /// </summary>
        private async void ShowSignUpPanel()
        {
            SignUpPanel panel = await _panelManager.Show<SignUpPanel>(transform.parent);
            panel.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }

        #endregion

        #region Forgot Password
        /// <summary>
        /// Method show forgot password panel and play tween animation. 
        /// </summary>
        private void OnClickShowForgotPasswordPanel()
        {
            // Same sequence as sign-up, but resizes the background to the forgot-password size
            // before that panel opens.
            if (_loginScreenCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }

            _loginScreenCanvasGroup.DOFade(0, 0.25f).OnComplete(ShowForgotPassPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.ForgotPasswordPanelSize, 0.5f);
        }

        /// <summary>
        /// Play Tween Animation When Show Forgot Password.
        /// </summary>
        private async void ShowForgotPassPanel()
        {
            var forgotPasswordPanel = await _panelManager.Show<ForgotPasswordPanel>(transform.parent);
            forgotPasswordPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }
        #endregion

        /// <summary>
        /// Finds the LoginWindow among this object's parents and caches its background
        /// RectTransform. Logs a warning and returns null when either lookup fails.
        /// </summary>
        private RectTransform GetBGWindow()
        {
            if (_cachedBGWindow != null)
                return _cachedBGWindow;

            var loginWindow = gameObject.GetComponentInParent<LoginWindow>();
            if (loginWindow == null)
            {
                LogHelper.LogWarning("Can not find LoginWindow!");
                return null;
            }

            _cachedBGWindow = loginWindow.GetRectTransformBG();
            if (_cachedBGWindow == null)
            {
                LogHelper.LogWarning("Can not find RectTransform!!!");
            }

            return _cachedBGWindow;
        }

        /// <summary>
        /// Cancels any code request in flight, then disposes the source and clears it so a later
        /// CancelRequest does nothing. The async countdown sees isActiveAndEnabled as false and
        /// stops within a second.
        /// </summary>
        private void OnDisable()
        {
            CancelRequest();
            _cts?.Dispose();
            _cts = null;
        }

        #region AutoLogin

        /// <summary>
        /// Runs only when the saved auto-login flag is set. It asks for a token with the
        /// "check_login" grant and empty credentials. Any error leaves the normal login UI showing;
        /// otherwise it hides the listed objects, shows the message and loading popup, and
        /// continues through OnLoginSuccess.
        /// </summary>
        private async void CheckCurrentLoginSessionForAutoLogin()
        {
            var getAutoLoginStatus = Constant.GetAutoLoginStatus();

            // Because currently it doesn't have flow auto login condition.
            if (!getAutoLoginStatus) return;

            _tmpAutoLoginMessage.SetText(string.Empty);


            // Success is judged by an empty error string, not by checking the token.
            var (token, error) = await _elrenexApi.FetchTokenRequestAsync(string.Empty, string.Empty,"check_login", 2, true);
            if (!string.IsNullOrEmpty(error))
            {
                // Flows to show normal login ui
                Debug.LogError($"[AutoLogin] failed {error}");
                return;
            }

            ShowAutoLoginMessage();
            ShowLoginLoading();
            OnLoginSuccess(token);
        }

        /// <summary>
        /// Hides the auto-login objects and builds the status text. For example, a stored nickname
        /// "Player1" gives "Logging in as" with the name on a new line; without one it reads
        /// "Logging in ".
        /// </summary>
        private void ShowAutoLoginMessage()
        {
            foreach (var go in _goNeedHiddenWhenAutoLogin)
            {
                if (go != null)
                    go.SetActive(false);
            }

            // Contruct message
            var accountDetail = string.Empty;

            var nickName = PlayerPrefs.GetString("nickName", string.Empty);
            if (!string.IsNullOrEmpty(nickName))
            {
                accountDetail = "as \n" + nickName;
            }

            _tmpAutoLoginMessage.SetText($"Logging in {accountDetail}");
        }
        #endregion

        /// <summary>
        /// Requests a token with the "guest" grant and empty credentials, with no lockout counting.
        /// An error is only logged, and success goes through the same OnLoginSuccess path as other
        /// logins.
        /// </summary>
        [ContextMenu("LoginAsGuest")]
        public async void StartLoginAsGuest()
        {
            var (token, error) = await _elrenexApi.FetchTokenRequestAsync(string.Empty, string.Empty, "guest", 2, true);
            if (!string.IsNullOrEmpty(error))
            {
                // Flows to show normal login ui
                Debug.LogError($"Failed to loginAsGuest {error}");
                return;
            }

            ShowLoginLoading();
            OnLoginSuccess(token);
        }


        /// <summary>
        /// Links the current guest account to a new account built from fixed literal details, then
        /// logs the serialized response as a warning; it can be run from the context menu.
        /// </summary>
        [ContextMenu("TestLinkAccount")]
        public async void StartTestLinkAccount()
        {
            var oauthResponse =
                await _elrenexApi.IdApiClient.LinkGuestAccountToNewAccount("tester+6@mail.example", "YOUR_PASSWORD",
                    "Test", "Tester");

            Debug.LogWarning(JsonConvert.SerializeObject(oauthResponse));
        }



    }
}
