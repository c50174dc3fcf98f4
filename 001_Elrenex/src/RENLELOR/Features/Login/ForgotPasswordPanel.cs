/*
 * Takes an email address for a password reset, validates it locally and sends it to the ID public
 * API. On success it moves to ForgotPassSuccessPanel, carrying the server's message. The field is
 * cleared whenever the panel is enabled, and a loading panel covers the request. Validation
 * failures also set a localization key on the message so its text follows that key. The back
 * button and the tooltip popup work as in the nickname panel.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DG.Tweening;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using RENLELOR.Features.Loading;
using Elrenex.Api;
using Elrenex.Api.Id.Types;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityWeld.Binding;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Api.Id;
using Elrenex.Shared.Datas;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;

namespace RENLELOR.Features.Login
{
    [Binding]
    [Injectable(scope: Scope.CLIENT_ROOT)]
    public class ForgotPasswordPanel : Panel
    {
        #region UI Fields
        [SerializeField]
        private TMP_InputField _emailInputField;
        
        [SerializeField]
        private Sprite _spriteBtnHignlight;

        [SerializeField]
        private Sprite _spriteBtnDark;

        [SerializeField]
        private Sprite _validInputSprite;

        [SerializeField]
        private Sprite _invalidInputSprite;

        [SerializeField]
        private TextMeshProUGUI _tmpMessageForgotPass;

        [SerializeField]
        private Button _btnSubmit;

        [SerializeField]
        private Button _btnBackToSignIn;

        [SerializeField]
        private CanvasGroup _forgotPassCanvasGroup;
        
        [Header("tooltip buttons")]
        
        [SerializeField]
        private Image _emailTooltipIcon;
        #endregion
        
        private RectTransform _cachedBGWindow;
        private Color _validTextColor = Color.white;
        private Color _invalidTextColor = Color.red;
        private bool _inputsWasInvalid = false;
        /// <summary>
        /// Localization component on the message text; Start switches it to custom keys so
        /// IsEmailValid can set the key for each error.
        /// </summary>
        private LocalizedTextMeshPro _localizedTextMessage;
        
        
        #region Unity Lifecycle
        /// <summary>
        /// Runs on every enable, so coming back to this panel starts with an empty field.
        /// </summary>
        private void OnEnable()
        {
            RefreshFormInputFields();
        }
        
        private void Start()
        {
            _localizedTextMessage = _tmpMessageForgotPass.gameObject.GetComponent<LocalizedTextMeshPro>();
            if (_localizedTextMessage != null)
            {
                _localizedTextMessage.UseCustomKey = true;
            }
            _btnBackToSignIn.onClick.AddListener(OnClickBackToSignIn);
            _btnSubmit.onClick.AddListener(OnClickSubmitForgotPass);
            _emailInputField.onSelect.AddListener((_) => _screenManager.ShowKeyboardScreen(_emailInputField, KeyboardScreen.TypeKeyboard.Normal));             
            UpdateButtonState();
        }
        
        private void RefreshFormInputFields()
        {
            _emailInputField.text = string.Empty;
        }

        
        /// <summary>
        /// First clears, once, the error look left by a failed submit; then enables submit for any
        /// non-empty text and sets the button sprite and label colour to match.
        /// </summary>
        public void UpdateButtonState()
        {
            // check if all condition done, enable RED buttonEmail
            if (_inputsWasInvalid)
            {
                SetInputFieldState(_emailInputField, true);
                _inputsWasInvalid = false;
                _tmpMessageForgotPass.gameObject.SetActive(false);
            }
            
            bool isAllValid = !string.IsNullOrEmpty(_emailInputField.text);       
            _btnSubmit.interactable = isAllValid;
            var submitImage = _btnSubmit.gameObject.GetComponent<Image>();
            var submitText = _btnSubmit.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            submitText.color = isAllValid ? Color.white : new Color32(114,165,242,255);
            submitImage.sprite = isAllValid ? _spriteBtnHignlight : _spriteBtnDark;
           
        }

        /// <summary>
        /// Unlike the nickname version, this only toggles the message's visibility and leaves its
        /// text to UpdateInputFieldUI.
        /// </summary>
        private void SetInputFieldState(TMP_InputField inputField, bool isValid)
        {
            var inputFieldImage = inputField.GetComponent<Image>();
            var iconImage = inputField.transform.Find("icon")?.GetComponent<Image>();  // Find the icon Image component
            
            // Set the text color to white if valid, red if invalid
            inputField.textComponent.color = isValid ? _validTextColor : _invalidTextColor;

            _tmpMessageForgotPass.gameObject.SetActive(!isValid);

            // Set sprite based on validation result
            if (inputFieldImage != null)
            {
                inputFieldImage.sprite = isValid ? _validInputSprite : _invalidInputSprite;
            }

            if (_emailTooltipIcon != null)
            {
                _emailTooltipIcon.color = isValid ? new Color32(153,155,161,255) : new Color32(226,55,56,255);; // Change color to red if invalid
            }
            
            if (iconImage != null)
            {
                iconImage.color = isValid ? _validTextColor : _invalidTextColor;
            }
        }
        
        private bool IsEmailValid(string email, out string errorMessage)
        {
            errorMessage = "";

            // Kiểm tra chuỗi rỗng
            if (string.IsNullOrEmpty(email))
            {
                errorMessage = StringLoginPanelMessage.EmailCannotBeEmpty;
                _localizedTextMessage.LocalizationKey = "EmailCannotBeEmpty";
                return false;
            }

            // Biểu thức chính quy kiểm tra định dạng email cơ bản
            string emailPattern = @"^[\w\.\+-]+@([\w-]+\.)+[\w-]{2,}$";
            if (!Regex.IsMatch(email, emailPattern))
            {
                errorMessage = StringLoginPanelMessage.InvalidEmailFormat;
                _localizedTextMessage.LocalizationKey = "InvalidEmailFormat";
                return false;
            }

            // Kiểm tra chỉ có một dấu @
            string[] parts = email.Split('@');
            if (parts.Length != 2)
            {
                errorMessage = StringLoginPanelMessage.MustContainOneAtSymbol;
                _localizedTextMessage.LocalizationKey = "MustContainOneAtSymbol";
                return false;
            }

            // Tách phần trước và sau dấu @
            string username = parts[0];
            // Lowercased, although below only its emptiness is checked.
            string domain = parts[1].ToLower(); // Chuyển domain về lowercase

            // Kiểm tra phần trước @ không rỗng
            if (string.IsNullOrEmpty(username))
            {
                errorMessage = StringLoginPanelMessage.UsernameCannotBeEmpty;
                _localizedTextMessage.LocalizationKey = "UsernameCannotBeEmpty";
                return false;
            }

            // Kiểm tra ký tự trong username
            string usernamePattern = @"^[a-zA-Z0-9._-]+$";
            if (!Regex.IsMatch(username, usernamePattern))
            {
                errorMessage = StringLoginPanelMessage.InvalidUsernameCharacters;
                _localizedTextMessage.LocalizationKey = "InvalidUsernameCharacters";
                return false;
            }

            // Kiểm tra domain không rỗng
            if (string.IsNullOrEmpty(domain))
            {
                errorMessage = StringLoginPanelMessage.DomainCannotBeEmpty;
                _localizedTextMessage.LocalizationKey = "DomainCannotBeEmpty";
                return false;
            }

            return true;
        }

        #endregion

        #region ButtonLogin Click
        
        /// <summary>
        /// This is async void, so callers don't wait for the loading panel to appear or hide.
        /// </summary>
        private async void ShowLoadingPanel(bool isShow = true)
        {
            if (isShow)
            {
                await _panelManager.Show<LoginLoadingPanel>(transform.parent);
            }
            else
            {
                await _panelManager.Hide<LoginLoadingPanel>();
            }
        }

        #endregion

        #region Submit Forgot Password
        /// <summary>
        /// Shows loading before validating, so an invalid email shows and then hides it straight
        /// away. A successful request moves on with result.Message; any unsuccessful result shows
        /// the no-account message. Loading is hidden after either outcome.
        /// </summary>
        private async void OnClickSubmitForgotPass()
        {
            ShowLoadingPanel();
            // The trimmed text is both validated and sent.
            string email = _emailInputField.text.Trim();
            
            bool isEmailValid = IsEmailValid(email, out string emailError);
            
            UpdateInputFieldUI(isEmailValid, emailError);
            if (!isEmailValid)
            {
                ShowLoadingPanel(false);
                return;
            }
            
            var input = new ForgotPasswordInput
            {
                email = email,
            };
            
            var result = await _elrenexApi.IdPublicApiClient.ForgotPassword(input);
            if (result.Success)
            {
                TransitionToSuccessPanel(result.Message);
            }
            else
            {
                UpdateInputFieldUI(false, StringLoginPanelMessage.NoAccountMatchEmail);
            }
            ShowLoadingPanel(false);
        }
        
        /// <summary>
        /// Sets the field look, the flag UpdateButtonState uses to reset it, and the message text
        /// and visibility; on success with no message, the message is emptied and hidden.
        /// </summary>
        private void UpdateInputFieldUI(bool isValid, string errorMessage = "")
        {
            SetInputFieldState(_emailInputField, isValid);
            _inputsWasInvalid = !isValid;
            _tmpMessageForgotPass.text = errorMessage;
            _tmpMessageForgotPass.gameObject.SetActive(!isValid);
        }
        
        /// <summary>
        /// Fades out over 0.25 s before showing the success panel, while the background resizes to
        /// the success-panel size over 0.5 s.
        /// </summary>
        private void TransitionToSuccessPanel(string message)
        {
            _forgotPassCanvasGroup.DOFade(0f, 0.25f).OnComplete(() =>
            {
                ShowForgotPassSuccessPanel(message);
            });
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.ForgotPassSuccessPanelSize, 0.5f);
        }

        private async void ShowForgotPassSuccessPanel(string message)
        {   
            // The message travels as panel data and reaches ForgotPassSuccessPanel.OnDataReceived,
            // which displays it.
            var config = new PanelConfig()
                .GetBuilder()
                .WithData(message)
                .Build();
            
            var signInSuccessPanel = await _panelManager.Show<ForgotPassSuccessPanel>(transform.parent, config: config);
            signInSuccessPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        }
        #endregion

        #region Sign In
        
        /// <summary>
        /// Fades out, then shows LoginPanel, while the background goes back to the sign-in size.
        /// </summary>
        private void OnClickBackToSignIn()
        {
            _forgotPassCanvasGroup.DOFade(0f, 0.25f).OnComplete(ShowLoginPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignInPanelSize, 0.5f);
        }

        private async void ShowLoginPanel()
        {
            var signInPanel = await _panelManager.Show<LoginPanel>(transform.parent);             
            signInPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        }
        #endregion

        #region BG UI Responsive
        /// <summary>
        /// Cached once found; a failed lookup logs a warning, returns null and is tried again on
        /// the next call.
        /// </summary>
        private RectTransform GetBGWindow()
        {
            if (_cachedBGWindow != null) return _cachedBGWindow;

            LoginWindow loginWindow = gameObject.GetComponentInParent<LoginWindow>();
            if (loginWindow == null)
            {
                LogHelper.LogWarning("Can not find LoginWindow!");
                return null;
            }

            _cachedBGWindow = loginWindow.GetRectTransformBG();

            if (_cachedBGWindow == null) LogHelper.LogWarning("Can not find RectTransform!!!");

            return _cachedBGWindow;
        }

        #endregion
        
        #region Popup Display
        
        private string _currentTooltip;
        private string _lastTooltipId;
        private int _clickCount;
        /// <summary>
        /// A second click on the same id hides the popup and resets; a new id starts counting at 1.
        /// The 10 s wait resets state only if no newer tooltip has replaced it.
        /// </summary>
        private async void ShowTooltip(string message, float yPos, string tooltipId)
        {
            // Xử lý double click
            if (_lastTooltipId == tooltipId)
            {
                _clickCount++;

                if (_clickCount >= 2)
                {
                    // Double click: ẩn popup và reset
                    await _popupManager.Hide<LoginTooltipPopup>();
                    _currentTooltip = null;
                    _lastTooltipId = null;
                    _clickCount = 0;
                    return;
                }
            }
            else
            {
                // Click mới: reset count
                _clickCount = 1;
                _lastTooltipId = tooltipId;
            }

            // Ẩn popup cũ (nếu có)
            await _popupManager.Hide<LoginTooltipPopup>();

            // Hiển thị popup mới
            var config = new PopupConfig
            {
            
                Message = message,
                Position = new Vector2(433.5f, yPos), // Điều chỉnh vị trí theo UI
                Duration = 10f,          
            };

            LoginTooltipPopup loginTooltipPopup = await _popupManager.ShowWithDuration<LoginTooltipPopup>(transform, true, config, false);
            // Removing and then adding keeps a single subscription if the same popup instance
            // comes back.
            loginTooltipPopup.OnActionPopupHide -= OnListenerPopupHide;
            loginTooltipPopup.OnActionPopupHide += OnListenerPopupHide;
            // Đặt thời gian tự đóng
            _currentTooltip = tooltipId;
            await Task.Delay(TimeSpan.FromSeconds(10));
            if (_currentTooltip == tooltipId)
            {
                _currentTooltip = null;
                _lastTooltipId = null;
                _clickCount = 0;
            }
        }

        /// <summary>
        /// The popup closed on its own, so the next click starts fresh.
        /// </summary>
        private void OnListenerPopupHide()
        {
            _currentTooltip = null;
            _lastTooltipId = null;
            _clickCount = 0;
        }

        /// <summary>
        /// Bound from the view; opens the email tooltip at y position 32.
        /// </summary>
        [Binding]
        public void ShowTooltipEmail()
        {
            ShowTooltip("Enter your registered email address to receive password reset instructions.", 32, "Email");
        }



        #endregion
    }
}
