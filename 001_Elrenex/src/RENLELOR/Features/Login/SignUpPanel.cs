/*
 * Runs a sign-up form made of five text inputs, a terms-of-use toggle and two toggles that show or
 * hide the passwords. Editing a field clears its error state, and the submit button turns on only
 * when every field is filled and the terms are accepted. On submit, a loading popup appears and
 * local checks run on the names, email and passwords. If they all pass, a create-user request goes
 * through the ID public API; success fades this panel out, resizes the shared login background and
 * opens a success panel, while a GraphQL error is split into per-field messages. The back button
 * runs the same fade and resize toward the login panel, and three bound tooltip methods share
 * click-count state so a second click on the same icon closes its tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using DG.Tweening;
using Elrenex.Api;
using Elrenex.Api.Id;
using Elrenex.Api.Id.Types;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using TORREBEX.UI;
using RENLELOR.Features.Popups;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace RENLELOR.Features.Login
{
    /// <summary>
    /// Binding lets UnityWeld views call the public [Binding] tooltip methods below; Injectable
    /// registers the panel in the client-root scope.
    /// </summary>
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class SignUpPanel : Panel
    {
        [SerializeField]
        private TMP_InputField _firstNameInputField;

        [SerializeField]
        private TMP_InputField _lastNameInputField;

        [SerializeField]
        private TMP_InputField _emailInputField;

        [SerializeField]
        private TMP_InputField _passwordInputField;
        [SerializeField]
        private TMP_InputField _confirmPassInputField;

        /// <summary>
        /// One error label shared by the first and last name fields, so a message written for one
        /// name replaces the other's.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _frisLastNameError;

        [SerializeField]
        private TextMeshProUGUI _emailError;

        [SerializeField]
        private TextMeshProUGUI _passwordError;
        [SerializeField]
        private TextMeshProUGUI _confirmPassError;
        /// <summary>
        /// This class only ever hides this label, whenever the terms toggle changes.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _termOfUseError;
        /// <summary>
        /// Each icon is recoloured by SetInputFieldState for its own field; the name fields have no
        /// tooltip icon.
        /// </summary>
        [Header("tooltip buttons")]
        [SerializeField]
        private Image _emailTooltipIcon;

        [SerializeField]
        private Image _passwordTooltipIcon;

        [SerializeField]
        private Image _confirmPassTooltipIcon;

        /// <summary>
        /// Background sprite of the sign-up button while it is enabled.
        /// </summary>
        [Header("Sprites form")]
        [SerializeField]
        private Sprite _spriteBtnHighlight;

        /// <summary>
        /// Background sprite of the sign-up button while it is disabled.
        /// </summary>
        [Header("Sprites form")]
        [SerializeField]
        private Sprite _spriteBtnDark;

        /// <summary>
        /// Input background sprites that SetInputFieldState swaps between for valid and invalid
        /// states.
        /// </summary>
        [SerializeField]
        private Sprite _validInputSprite;

        [SerializeField]
        private Sprite _invalidInputSprite;

        [SerializeField]
        private Button _btnSignUp;

        [SerializeField]
        private Button _btnBackToSignIn;

        [SerializeField]
        private Toggle _toggleTermsOfUse;

        /// <summary>
        /// Toggles for the password and confirm-password fields; a value of true means the text is
        /// masked.
        /// </summary>
        [SerializeField]
        private Toggle _toggleHideShowPass0;

        [SerializeField]
        private Toggle _toggleHideShowPass1;

        /// <summary>
        /// Applied to input text and icons by SetInputFieldState; the invalid color replaces it
        /// when a field fails.
        /// </summary>
        private Color _validTextColor = Color.white;

        private Color _invalidTextColor = Color.red;
        /// <summary>
        /// Filled lazily by GetBGWindow and reused for every later resize.
        /// </summary>
        private RectTransform _cachedBGWindow;

        /// <summary>
        /// Read in Start; while it is null, both transitions log an error and do nothing.
        /// </summary>
        private CanvasGroup _signUpCanvasGroup;


        /// <summary>
        /// Name of the placeholder child that SetPlaceholderLocalization looks for under each
        /// field's "Text Area".
        /// </summary>
        private const string PLACEHOLDER_INPUTFIELD_NAME = "Placeholder";

        // Các key localization
        private const string KEY_LANG_FULL_NAME = "FullName";
        /// <summary>
        /// The first-name placeholder uses the FullName key, and the last-name placeholder uses
        /// this one.
        /// </summary>
        private const string KEY_LANG_LAST_NAME = "LastName";
        private const string KEY_LANG_CONFIRM_PASSWORD = "ConfirmPassword";
        private const string KEY_LANG_PASSWORD = "Password";
        /// <summary>
        /// Key assigned to the terms toggle's label in Start.
        /// </summary>
        private const string KEY_LANG_TERMOFUSE = "AcceptTerm";

        /// <summary>
        /// Message keys for the three tooltips; the password key constant also doubles as the
        /// password tooltip's id.
        /// </summary>
        private const string KEY_LANG_TOOLTIP_EMAIL_MESSAGE = "TooltipEmailMessage";
        private const string KEY_LANG_TOOLTIP_PASS_MESSAGE = "TooltipPasswordMessage";
        private const string KEY_LANG_TOOLTIP_CONFIRMPASS_MESSAGE = "TooltipRePasswordMessage";

        // Key validate
        public const string KEY_LANG_ERROR_FULL_NAME = "ValidateFullNameError";
        /// <summary>
        /// Error message keys, resolved through LocalizationManager when validation fails.
        /// </summary>
        public const string KEY_LANG_ERROR_EMAIL = "ValidateEmailError";
        public const string KEY_LANG_ERROR_PASS = "ValidatePasswordError";
        public const string KEY_LANG_ERROR_CONFIRMPASS = "ValidateConfirmPassError";
        public const string KEY_LANG_ERROR_DONTMATCHPASS = "PasswordsDoNotMatch";
        public const string KEY_LANG_SIGNUP_SUCCESS = "SignUpSuccessMessage";

        // Tooltip hiện tại đang hiển thị
        private string _currentTooltip;
        // Lưu ID của tooltip vừa click (để kiểm tra double click)
        private string _lastTooltipId;

        // Đếm số lần click cùng 1 tooltip
        private int _clickCount;

        /// <summary>
        /// Clears the form each time the panel is enabled. On the first enable, Start has not yet
        /// added listeners; on later enables, these changes fire the change listeners, which hide
        /// errors and refresh the button.
        /// </summary>
        private void OnEnable()
        {
            RefreshFormInputFields();
        }

        /// <summary>
        /// Adds the show/hide listeners and then calls both handlers with true, so both password
        /// fields start masked whatever the toggles show.
        /// </summary>
        private void Awake()
        {
            _toggleHideShowPass0.onValueChanged.AddListener(OnChangeValHideAndShowPass0);
            _toggleHideShowPass1.onValueChanged.AddListener(OnChangeValHideAndShowPass1);
            OnChangeValHideAndShowPass0(true);
            OnChangeValHideAndShowPass1(true);
        }

        /// <summary>
        /// Switches the content type between Password (masked) and Standard, then forces the label
        /// to redraw so the change shows without further typing.
        /// </summary>
        private void OnChangeValHideAndShowPass0(bool isHide)
        {
            _passwordInputField.contentType = isHide ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            _passwordInputField.ForceLabelUpdate();
        }

        private void OnChangeValHideAndShowPass1(bool isHide)
        {
            _confirmPassInputField.contentType = isHide ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            _confirmPassInputField.ForceLabelUpdate();
        }

        /// <summary>
        /// Wiring happens here, after Awake and the first OnEnable, so the clear done in that first
        /// OnEnable triggers none of these listeners.
        /// </summary>
        private void Start()
        {
            _signUpCanvasGroup = gameObject.GetComponent<CanvasGroup>();

            // Bắt sự kiện nút Back
            _btnBackToSignIn.onClick.AddListener(OnClickBackToSignIn);

            // Bắt sự kiện click nút SignUp
            _btnSignUp.onClick.AddListener(OnClickSignUp);

            // Bắt sự kiện nhập liệu, validate realtime

            _firstNameInputField.onValueChanged.AddListener(a =>
            {
                OnInputValueChanged(_firstNameInputField, _frisLastNameError);
            });
            // Selecting any field, password fields included, opens the on-screen keyboard in its
            // Normal layout bound to that field.
            _firstNameInputField.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_firstNameInputField, KeyboardScreen.TypeKeyboard.Normal);
            });

            _lastNameInputField.onValueChanged.AddListener(a =>
            {
                OnInputValueChanged(_lastNameInputField, _frisLastNameError);
            });
            _lastNameInputField.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_lastNameInputField, KeyboardScreen.TypeKeyboard.Normal);
            });

            _emailInputField.onValueChanged.AddListener(a =>
            {
                OnInputValueChanged(_emailInputField, _emailError);
            });
            _emailInputField.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_emailInputField, KeyboardScreen.TypeKeyboard.Normal);
            });

            _passwordInputField.onValueChanged.AddListener(a =>
            {
                OnInputValueChanged(_passwordInputField, _passwordError);
            });
            _passwordInputField.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_passwordInputField, KeyboardScreen.TypeKeyboard.Normal);
            });


            _confirmPassInputField.onValueChanged.AddListener(a =>
            {
                OnInputValueChanged(_confirmPassInputField, _confirmPassError);
            });
            _confirmPassInputField.onSelect.AddListener(_ =>
            {
                _screenManager.ShowKeyboardScreen(_confirmPassInputField, KeyboardScreen.TypeKeyboard.Normal);
            });

            // Changing the terms toggle hides its error and re-evaluates the button, which needs
            // the toggle on.
            _toggleTermsOfUse.onValueChanged.AddListener(a =>
            {
                _termOfUseError.gameObject.SetActive(false);
                UpdateButtonState();
            });

            // Setup nút Sign Up ban đầu
            UpdateButtonState();

            // The email field gets no placeholder key here, so its placeholder keeps whatever it
            // already had.
            SetPlaceholderLocalization(_firstNameInputField, KEY_LANG_FULL_NAME);
            SetPlaceholderLocalization(_lastNameInputField, KEY_LANG_LAST_NAME);
            SetPlaceholderLocalization(_passwordInputField, KEY_LANG_PASSWORD);
            SetPlaceholderLocalization(_confirmPassInputField, KEY_LANG_CONFIRM_PASSWORD);

            // Cập nhật key localization cho toggle
            Transform textTransform = _toggleTermsOfUse.transform.Find("Text (TMP)");
            // Find returns null when the toggle has no "Text (TMP)" child, and in that case the
            // label keeps its existing key.
            if (textTransform != null)
            {
                var localizedText = textTransform.GetComponent<LocalizedTextMeshPro>();
                if (localizedText != null)
                {
                    localizedText.UseCustomKey = true;
                    localizedText.LocalizationKey = KEY_LANG_TERMOFUSE;
                }
            }
        }

        // Hàm set key localization cho placeholder của input field
        private void SetPlaceholderLocalization(TMP_InputField inputField, string localizationKey)
        {
            // A missing field is only logged, so one bad reference doesn't stop the other
            // placeholders from being set.
            if (inputField == null)
            {
                Debug.LogError("Input Field is NULL for key: " + localizationKey);
                return;
            }

            // Expects the layout InputField > "Text Area" > "Placeholder"; this step only checks
            // the final lookup for null.
            Transform placeholderTransform = inputField.transform
                                             .Find("Text Area")
                                             .Find(PLACEHOLDER_INPUTFIELD_NAME);

            if (placeholderTransform != null)
            {
                var localizedText = placeholderTransform.GetComponent<LocalizedTextMeshPro>();
                if (localizedText != null)
                {
                    // UseCustomKey makes the component use this key instead of its own.
                    localizedText.UseCustomKey = true;
                    localizedText.LocalizationKey = localizationKey;
                    Debug.Log("Set key '" + localizationKey + "' for placeholder of " + inputField.name + ".");
                }
                else
                {
                    Debug.LogError("LocalizedTextMeshPro component not found on Placeholder child of " + inputField.name + ".");
                }
            }
            else
            {
                Debug.LogError("Child GameObject named 'Placeholder' not found for " + inputField.name + ".");
            }
        }

        /// <summary>
        /// Resets text to empty and unchecks the terms toggle, which leaves the sign-up button
        /// disabled.
        /// </summary>
        private void RefreshFormInputFields()
        {
            _firstNameInputField.text = string.Empty;
            _lastNameInputField.text = string.Empty;
            _emailInputField.text = string.Empty;
            _passwordInputField.text = string.Empty;
            _confirmPassInputField.text = string.Empty;
            _toggleTermsOfUse.isOn = false;
        }

        // Event khi giá trị của input thay đổi
        private void OnInputValueChanged(TMP_InputField inputField, TextMeshProUGUI errorText)
        {
            // The error label is hidden but its text is kept, and the field goes back to its valid
            // look as soon as the user types.
            errorText.gameObject.SetActive(false);
            SetInputFieldState(inputField, true);
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            // Checks only that each field is non-empty, so whitespace counts; for example, a first
            // name of " " with all other fields filled and the toggle on enables the button. Real
            // checks wait until submit.
            bool activeButton =
                !string.IsNullOrEmpty(_firstNameInputField.text) &&
                !string.IsNullOrEmpty(_lastNameInputField.text) &&
                !string.IsNullOrEmpty(_emailInputField.text) &&
                !string.IsNullOrEmpty(_passwordInputField.text) &&
                !string.IsNullOrEmpty(_confirmPassInputField.text) &&
                _toggleTermsOfUse.isOn;


            _btnSignUp.interactable = activeButton;

            // Đổi sprite backup
            Image backupImage = _btnSignUp.GetComponent<Image>();
            var text = _btnSignUp.GetComponentInChildren<TextMeshProUGUI>();
            // The label is white when enabled and a fixed RGBA color when disabled, matching the
            // sprite swap below.
            text.color = activeButton ? Color.white : (Color)new Color32(114,165,242,255);
            backupImage.sprite = activeButton ? _spriteBtnHighlight : _spriteBtnDark;
        }

        /// <summary>
        /// An async void method, so callers go on without waiting for the popup to finish showing
        /// or hiding.
        /// </summary>
        private async void ShowLoadingPanel(bool isShow = true)
        {
            if (isShow)
            {
                await _popupManager.Show<LoadingPopup>(transform.parent, false);
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
            }
        }

        // Khi bấm nút SignUp
        private async void OnClickSignUp()
        {
            // The popup is requested before validation, so a failed check shows it briefly and
            // then asks for it to be hidden.
            ShowLoadingPanel();

            // Kiểm tra xem có lỗi nào không. Nếu có thì dừng.
            if (!ValidateInputs())
            {
                ShowLoadingPanel(false);
                return;
            }

            // Reached only when every local check passes; CreateUserAsync hides the loading popup
            // itself.
            await CreateUserAsync();
        }

        /// <summary>
        /// Call api create user
        /// </summary>
        private async Task CreateUserAsync()
        {
            try
            {
                // The names are trimmed but the email and password are sent exactly as typed;
                // gender is always sent as "OTHER".
                var userCreate = new CreateUser
                {
                    email = _emailInputField.text,
                    firstName = _firstNameInputField.text.Trim(),
                    lastName = _lastNameInputField.text.Trim(),
                    gender = "OTHER",
                    password = _passwordInputField.text,
                };

                var responseUser = await _elrenexApi.IdPublicApiClient.CreateUser(userCreate);
                // Success means a response whose email is non-empty; a null response or empty
                // email is only logged and leaves the form as it is.
                if (responseUser != null && !string.IsNullOrEmpty(responseUser.email))
                {
                    TransitionToSuccessScreen();
                }
                else
                {
                    LogHelper.LogError("Failed to create user: Invalid response or username is empty.");
                }
            }
            catch (GraphQLException ex)
            {
                LogHelper.LogError($"Error creating user: {ex.Message}\nType: {ex.GetType().Name}\nStack Trace: {ex.StackTrace}\nInner Exception: {ex.InnerException?.Message ?? "None"}");
                // Server validation errors are mapped back onto the form fields so the user sees
                // them inline.
                ExtractErrorCode(ex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error creating user: {ex.Message}\nType: {ex.GetType().Name}\nStack Trace: {ex.StackTrace}");
            }

            // Reached on success, on an empty response and after any exception, so the loading
            // popup is always hidden.
            ShowLoadingPanel(false);
        }

        /// <summary>
        /// Extracts and categorizes error messages based on property names (e.g., firstName, lastName, email, password).
        /// </summary>
        /// <param name="exception"> info error response </param>
        private void ExtractErrorCode(GraphQLException exception)
        {
            try
            {
                // Serialises the exception and parses the result back into a structured error
                // response with per-property details.
                var errorResponse = ErrorResponseSerializer.Deserialize(ErrorResponseSerializer.Serialize(exception));
                var messageProperty = new Dictionary<string, string>();

                // Validate errorResponse and Errors list
                if (errorResponse == null || errorResponse.Errors == null)
                {
                    UnityEngine.Debug.LogWarning("[ExtractErrorCode] Error response is null or contains no errors");
                    return;
                }

                // Parse errors
                foreach (var error in errorResponse.Errors)
                {
                    // Errors with a details list are keyed by property name; errors without one
                    // fall under "email", so they show beneath the email field.
                    if (error.Extensions.Details != null)
                    {
                        foreach (var detail in error.Extensions.Details)
                        {
                            // Only the first message for each property is kept, and a later error
                            // naming the same property overwrites an earlier one.
                            messageProperty[detail.Property] = detail.Errors[0];
                        }
                    }
                    else
                    {
                        // Without details, the message is shown as an email error
                        messageProperty["email"] = error?.Message ?? "Unknown error";
                    }
                }

                // Handle errors
                foreach (var message in messageProperty.Keys)
                {
                    // Only these four property names reach the UI; any other key, such as one for
                    // the confirm password, is dropped silently.
                    switch (message)
                    {
                        case "firstName":
                            // First and last name share one error label, so if both come back, the
                            // label shows whichever is handled last.
                            SetInputFieldState(_firstNameInputField, false, _frisLastNameError, messageProperty[message]);
                            break;
                        case "lastName":
                            SetInputFieldState(_lastNameInputField, false, _frisLastNameError, messageProperty[message]);
                            break;
                        case "email":
                            SetInputFieldState(_emailInputField, false, _emailError, messageProperty[message]);
                            break;
                        case "password":
                            SetInputFieldState(_passwordInputField, false, _passwordError, messageProperty[message]);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing the error is logged, leaving the form without inline
                // messages.
                UnityEngine.Debug.LogError($"[ExtractErrorCode] Processing failed: {ex.Message}");
            }
        }

        // Chuyển sang panel Success
        private void TransitionToSuccessScreen()
        {
            // Without a CanvasGroup, no fade is possible, so the success panel is never shown.
            if (_signUpCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }
            // The email is read when the 0.25s fade ends, not when the request succeeded; the
            // background resize runs at the same time over 0.5s.
            _signUpCanvasGroup.DOFade(0, 0.25f).OnComplete(() => ShowSignUpSuccessPanel(_emailInputField.text));
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignUpSuccessPanelSize, 0.5f);
        }

        private async void ShowSignUpSuccessPanel(string emailSignUp)
        {
            // The success message is localised with the email passed as an argument to the text.
            var message = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_SIGNUP_SUCCESS, emailSignUp);
            var config = new PanelConfig().GetBuilder().WithData(message).Build();
            // The config carries the localised message as data for the success panel.
            var newPanel = await _panelManager.Show<SignUpSuccessPanel>(transform.parent, false, config: config);
            // The new panel's CanvasGroup is faded to 1 over 0.5s, so the panel is expected to
            // have one.
            newPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        }

        #region Validation PanelSignUp
        // Kiểm tra toàn bộ input khi bấm SignUp
        private bool ValidateInputs()
        {
            // Every check runs, with no early return, so all invalid fields are marked in a single
            // submit.
            bool isValid = true;

            // Validate First Name
            if (!IsFirstNameValid(_firstNameInputField.text))
            {
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_FULL_NAME);
                SetInputFieldState(_firstNameInputField, false, _frisLastNameError, mess);
                isValid = false;
            }

            // Validate Last Name
            if (!IsFirstNameValid(_lastNameInputField.text))
            {
                // The last name uses the same rule and message as the first name, and writes to
                // the same shared label.
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_FULL_NAME);
                SetInputFieldState(_lastNameInputField, false, _frisLastNameError, mess);
                isValid = false;
            }

            // Validate Email
            if (!IsEmailValid(_emailInputField.text))
            {
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_EMAIL);
                SetInputFieldState(_emailInputField, false, _emailError, mess);
                isValid = false;
            }

            // Validate Password
            if (!IsValidPassword(_passwordInputField.text))
            {
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_PASS);
                SetInputFieldState(_passwordInputField, false, _passwordError, mess);
                isValid = false;
            }

            // Validate Confirm Password
            if (_passwordInputField.text != _confirmPassInputField.text)
            {
                // A mismatch is reported first; the confirm field's own strength message appears
                // only when both entries are equal and still fail the password rule.
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_DONTMATCHPASS);
                SetInputFieldState(_confirmPassInputField, false, _confirmPassError, mess);
                isValid = false;
            } else if (!IsValidPassword(_confirmPassInputField.text))
            {
                var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_ERROR_CONFIRMPASS);
                SetInputFieldState(_confirmPassInputField, false, _confirmPassError, mess);
                isValid = false;
            }
            return isValid;
        }

        // PanelSignUp: Kiểm tra tên
        private bool IsFirstNameValid(string firstName)
        {
            // Surrounding spaces are trimmed first, so "  Jo  " is checked as "Jo", which passes.
            firstName = firstName?.Trim();
            // Trimmed length must be 1 to 25, so a 26-character name fails.
            if (string.IsNullOrWhiteSpace(firstName) || firstName.Length > 25)
                return false;

            if (firstName.Length == 1 && char.IsWhiteSpace(firstName[0]))
                return false;

            // Letters, digits and ._-~!@# only, so an inner space fails: "Anna Marie" is rejected
            // and "Anna-Marie" is accepted.
            return firstName.All(c => char.IsLetterOrDigit(c) || "._-~!@#".Contains(c));
        }

        // PanelSignUp: Kiểm tra Email
        private bool IsEmailValid(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            return Regex.IsMatch(email, @"^[\w\.\+-]+@([\w-]+\.)+[\w-]{2,}$");
        }

        // PanelSignUp: Kiểm tra password yêu cầu
        private bool IsValidPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return false;

            // The password needs at least 8 characters from the allowed set, with at least one
            // lowercase letter, one uppercase letter, one digit and one of !@#$%^&*()_+=-.
            // "Passw0rd!" passes; "Passw0rd" (no symbol) and "Pass w0rd!" (space) fail.
            return password.Length >= 8 &&
                   Regex.IsMatch(password, @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[!@#$%^&*()_+=-])[A-Za-z\d!@#$%^&*()_+=-]{8,}$");
        }

        // PanelSignUp: Kiểm tra Email tồn tại
        private bool CheckExistingEmail(string email)
        {
            return true;
        }

        // Hàm dùng chung để đổi sprite, màu, ẩn/hiện text lỗi
        private void SetInputFieldState(TMP_InputField inputField, bool isValid, TextMeshProUGUI errorText = null, string errorMessage = "")
        {
            // The background Image and the "icon" child are optional; a missing one is simply not
            // updated.
            Image backupImage = inputField.GetComponent<Image>();
            Image iconImage = inputField.transform.Find("icon")?.GetComponent<Image>();

            // Only the email and password fields have tooltip icons to recolour.
            Image tooltipIcon = null;
            if (inputField == _emailInputField)
                tooltipIcon = _emailTooltipIcon;
            else if (inputField == _passwordInputField)
                tooltipIcon = _passwordTooltipIcon;
            else if (inputField == _confirmPassInputField)
                tooltipIcon = _confirmPassTooltipIcon;

            // Text and icon colors switch between _validTextColor and _invalidTextColor.
            inputField.textComponent.color = isValid ? _validTextColor : _invalidTextColor;
            if (backupImage != null)
            {
                backupImage.sprite = isValid ? _validInputSprite : _invalidInputSprite;
            }
            if (iconImage != null)
            {
                iconImage.color = isValid ? _validTextColor : _invalidTextColor;
            }
            if (tooltipIcon != null)
            {
                // The tooltip icon uses one of two fixed RGBA colors, depending on validity.
                tooltipIcon.color = isValid ? new Color32(153, 155, 161, 255) : new Color32(226, 55, 56, 255);
            }

            // The message is always written, so a call with isValid true and the default empty
            // message clears and hides the label.
            if (errorText != null)
            {
                errorText.text = errorMessage;
                errorText.gameObject.SetActive(!isValid);
            }
        }
        #endregion
        #region ClickHandle
        // Quay lại màn hình LoginPanel
        private void OnClickBackToSignIn()
        {
            // Without a CanvasGroup, no fade is possible, so the login panel is never shown.
            if (_signUpCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }
            // The fade and the background shrink to the sign-in size run at the same time; the
            // login panel appears once the 0.25s fade ends.
            _signUpCanvasGroup.DOFade(0, 0.25f).OnComplete(ShowLoginPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignInPanelSize, 0.5f);
        }

        private async void ShowLoginPanel()
        {
            // The login panel's CanvasGroup is faded to 1 over 0.5s, so that panel is expected to
            // have one.
            var newPanel = await _panelManager.Show<LoginPanel>(transform.parent);
            newPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        }
        #endregion
        #region ToolTip handle
        // Lấy RectTransform cha
        private RectTransform GetBGWindow()
        {
            // A null cache is retried on every call, so a failed lookup is repeated and logged
            // each time.
            if (_cachedBGWindow != null)
            {
                return _cachedBGWindow;
            }

            // Searches this object and its parents for a LoginWindow and returns null if none is
            // found.
            var parentWindow = gameObject.GetComponentInParent<LoginWindow>();
            if (parentWindow == null)
            {
                LogHelper.LogWarning("Can not find LoginWindow!");
                return null;
            }

            // Caches the background rect; callers resize it directly with DOSizeDelta.
            _cachedBGWindow = parentWindow.GetRectTransformBG();
            if (_cachedBGWindow == null)
            {
                LogHelper.LogWarning("Can not find RectTransform!!!");
            }
            return _cachedBGWindow;
        }

        private async void ShowTooltip(string message, float yPos, string tooltipId)
        {
            // Nếu đang cùng 1 tooltip vừa hiện => tăng đếm click
            if (_lastTooltipId == tooltipId)
            {
                // A second click on the same icon closes its tooltip and resets all tooltip state
                // instead of showing it again.
                _clickCount++;
                if (_clickCount >= 2)
                {
                    await _popupManager.Hide<LoginTooltipPopup>();
                    _currentTooltip = null;
                    _lastTooltipId = null;
                    _clickCount = 0;
                    return;
                }
            }
            else
            {
                // Reset nếu khác tooltip trước
                _clickCount = 1;
                // A click on a different icon starts a fresh count of 1 for that icon.
                _lastTooltipId = tooltipId;
            }

            // Tắt tooltip cũ nếu có
            await _popupManager.Hide<LoginTooltipPopup>();

            // The x position is fixed; only y differs per field. The 10s duration matches the
            // delay below.
            var config = new PopupConfig()
            {
                Message = message,
                Position = new Vector2(433.5f, yPos),
                Duration = 10.0f
            };

            var msgPopup = await _popupManager.ShowWithDuration<LoginTooltipPopup>(transform, true, config);
            // Reset trạng thái khi popup bị ẩn
            msgPopup.OnActionPopupHide -= OnListenerPopupHide;
            // The handler is removed before it is added, so it is never registered twice on the
            // same popup.
            msgPopup.OnActionPopupHide += OnListenerPopupHide;
            _currentTooltip = tooltipId;

            // Đặt một tác vụ delay để chạy sau 10 giây để đảm bảo rằng trạng thái được reset ngay cả khi người dùng không click vào icon sau khi tooltip hiển thị.
            await Task.Delay(TimeSpan.FromSeconds(10));

            // Reset trạng thái để người dùng có thể thấy lại tooltip từ đầu
            if (_currentTooltip == tooltipId)
            {
                // After 10s, the state is reset only if this tooltip is still current, so a
                // tooltip opened later keeps its state. For example, opening Email and then
                // Password 3s later leaves Password's state untouched when the Email wait ends.
                _currentTooltip = null;
                _lastTooltipId = null;
                _clickCount = 0;
            }
        }

        /// <summary>
        /// Runs when a tooltip popup hides, for example after its duration ends, so the next click
        /// on any icon opens it fresh.
        /// </summary>
        private void OnListenerPopupHide()
        {
            _currentTooltip = null;
            _lastTooltipId = null;
            _clickCount = 0;
        }

        /// <summary>
        /// The email tooltip, called through the UnityWeld binding at a fixed y offset.
        /// </summary>
        [Binding]
        public void ShowTooltipEmail()
        {
            var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_TOOLTIP_EMAIL_MESSAGE);
            ShowTooltip(mess, 63.0f, "Email");
        }

        /// <summary>
        /// The password tooltip; it uses the password key constant as its tooltip id.
        /// </summary>
        [Binding]
        public void ShowTooltipPassword()
        {
            var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_TOOLTIP_PASS_MESSAGE);
            ShowTooltip(mess, -31.0f, KEY_LANG_PASSWORD);
        }

        /// <summary>
        /// The confirm-password tooltip, with its own id so its clicks are counted apart from the
        /// others.
        /// </summary>
        [Binding]
        public void ShowTooltipRePassword()
        {
            var mess = LocalizationManager.Instance.GetLocalizedText(KEY_LANG_TOOLTIP_CONFIRMPASS_MESSAGE);
            ShowTooltip(mess, -126.0f, "RePassword");
        }
        #endregion
    }
}
