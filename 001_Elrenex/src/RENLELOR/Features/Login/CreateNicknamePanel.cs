/*
 * Collects a nickname, checks it on submit and, if it passes, adds it to a static in-memory list
 * and opens the default-avatar selection screen. While typing, the submit button only switches
 * between enabled and disabled looks based on whether the field is empty. The full rule check in
 * ValidateNickname runs only on submit. A failure gives the field, its icon and the tooltip icon
 * the error look until the next edit. The back button fades this panel out and hands over to
 * LoginPanel while the shared background window resizes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using RENLELOR.Features.Login.Avatar;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityWeld.Binding;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;

namespace RENLELOR.Features.Login
{
    [Binding]
    [Injectable(scope: Scope.CLIENT_ROOT)]
    public class CreateNicknamePanel : Panel
    {
        #region UI Fields
        [SerializeField]
        private TMP_InputField _nickNameInputField;
        
        [SerializeField]
        private Sprite _spriteBtnHignlight;

        [SerializeField]
        private Sprite _spriteBtnDark;

        [SerializeField]
        private Sprite _validInputSprite;

        [SerializeField]
        private Sprite _invalidInputSprite;

        [SerializeField]
        private TextMeshProUGUI _tmpMessage;

        [SerializeField]
        private Button _btnSubmit;

        [SerializeField]
        private Button _btnBackToSignIn;

        [SerializeField]
        private CanvasGroup _nickNameCanvasGroup;
        
        [Header("tooltip buttons")]
        
        [SerializeField]
        private Image _nickNameTooltipIcon;
        #endregion

        /// <summary>
        /// Background RectTransform of the parent LoginWindow, looked up lazily by GetBGWindow and
        /// kept once found.
        /// </summary>
        private RectTransform _cachedBGWindow;
        private Color _validTextColor = Color.white;
        private Color _invalidTextColor = Color.red;
        /// <summary>
        /// Set when a submit fails validation; the next text change uses it to restore the normal
        /// field look once, then clears it.
        /// </summary>
        private bool _inputsWasInvalid = false; 
        
        /// <summary>
        /// Taken-name list that ValidateNickname checks case-insensitively; it is static, so names
        /// added on submit are shared by every instance of this panel.
        /// </summary>
        private static readonly List<string> TestExistingNicknames = new List<string>
        {
            "john_doe",
            "test.user",
            "cool_guy123",
            "jane.smith"
        };
        
        #region Unity Lifecycle
        private void Start()
        {
            // Submit goes to OnClickSubmitForgotPass, which is where the nickname is validated.
            _btnBackToSignIn.onClick.AddListener(OnClickBackToSignIn);
            _btnSubmit.onClick.AddListener(OnClickSubmitForgotPass);
            _nickNameInputField.onValueChanged.AddListener(OnInputSignInValueChanged);
            // Selecting the field opens the on-screen keyboard screen for it in normal layout.
            _nickNameInputField.onSelect.AddListener((_) => _screenManager.ShowKeyboardScreen(_nickNameInputField, KeyboardScreen.TypeKeyboard.Normal));             
            
            // Sets the starting button look; with an empty field the submit button starts
            // disabled.
            UpdateButtonState();
        }
        #endregion

        #region Input Handling
        private void OnInputSignInValueChanged(string newValue)
        {
            // Only the first edit after a failed submit resets the error styling; passing true
            // with the default message also empties and hides the message.
            if (_inputsWasInvalid)
            {
                SetInputFieldState(_nickNameInputField, true);
                _inputsWasInvalid = false;
            }
            
            UpdateButtonState();
        }
        
        /// <summary>
        /// Enables submit for any non-empty text, even text that ValidateNickname will later
        /// reject, and swaps the button sprite and label colour to match; it expects an Image on
        /// the button and a TextMeshProUGUI among its children.
        /// </summary>
        private void UpdateButtonState()
        {
            // check if all condition done, enable RED buttonEmail
            bool isAllValid = !string.IsNullOrEmpty(_nickNameInputField.text);       
            _btnSubmit.interactable = isAllValid;
            var submitImage = _btnSubmit.gameObject.GetComponent<Image>();
            var submitText = _btnSubmit.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            submitText.color = isAllValid ? Color.white : new Color32(114,165,242,255);
            submitImage.sprite = isAllValid ? _spriteBtnHignlight : _spriteBtnDark;
        }

        /// <summary>
        /// Applies the valid or error look to a field: text colour, message text and visibility,
        /// background sprite, tooltip icon tint, and the tint of an optional child named icon.
        /// </summary>
        private void SetInputFieldState(TMP_InputField inputField, bool isValid, string errorMessage = "")
        {
            var inputFieldImage = inputField.GetComponent<Image>();
            var iconImage = inputField.transform.Find("icon")?.GetComponent<Image>();  // Find the icon Image component
            
            // Set the text color to white if valid, red if invalid
            inputField.textComponent.color = isValid ? _validTextColor : _invalidTextColor;

            _tmpMessage.text = errorMessage;
            _tmpMessage.gameObject.SetActive(!isValid);

            // Set sprite based on validation result
            if (inputFieldImage != null)
            {
                inputFieldImage.sprite = isValid ? _validInputSprite : _invalidInputSprite;
            }

            var emailTooltipIcon = _nickNameTooltipIcon;
            if (emailTooltipIcon != null)
            {
                emailTooltipIcon.color = isValid ? new Color32(153,155,161,255) : new Color32(226,55,56,255);; // Change color to red if invalid
            }

            if (iconImage != null)
            {
                iconImage.color = isValid ? _validTextColor : _invalidTextColor;
            }
        }

        #endregion

        #region Submit Forgot Password
        /// <summary>
        /// Runs ValidateNickname, shows the result on the field and records a failure for
        /// OnInputSignInValueChanged. On success the lowercased text joins the taken list, so
        /// submitting the same name again in any letter case fails as already taken.
        /// </summary>
        private void OnClickSubmitForgotPass()
        {
            string nickname = _nickNameInputField.text;
            string errorMessage = "";
            
            bool isValid = ValidateNickname(nickname, out errorMessage);
            SetInputFieldState(_nickNameInputField, isValid, errorMessage);
            _inputsWasInvalid = !isValid;

            if (isValid)
            {
                TestExistingNicknames.Add(nickname.ToLower());
                LogHelper.Log($"Nickname '{nickname}' added successfully!");
                // This is an async void call and is not awaited, so this method returns before the
                // avatar screen is shown.
                TransitionToSelectDefaultAvatar();
            }
            
        }
        
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, leaving its message in
        /// errorMessage. The checks are: empty after trimming, length 8 to 32, only ASCII letters,
        /// digits, underscore and dot, and not already taken ignoring case. Example: "  John_Doe "
        /// trims to "John_Doe" (8 chars) and passes the pattern. Its lowercase form john_doe is in
        /// the list, so it fails as taken.
        /// </summary>
        public bool ValidateNickname(string nickname, out string errorMessage)
        {
            errorMessage = ""; // Default: no error

            // 1. Kiểm tra chuỗi rỗng hoặc chỉ có khoảng trắng
            nickname = nickname?.Trim(); // Loại bỏ khoảng trắng đầu cuối
            // Null input stays null through the null-conditional Trim and ends here, as does
            // all-whitespace input.
            if (string.IsNullOrEmpty(nickname))
            {
                errorMessage = "Nickname cannot be empty.";
                return false;
            }

            // 2. Độ dài từ 8-32 ký tự
            if (nickname.Length < 8 || nickname.Length > 32)
            {
                errorMessage = "Nickname must be between 8 and 32 characters.";
                return false;
            }

            // 3. Không có space, chỉ chứa letters, numbers, underscores hoặc dots
            if (!System.Text.RegularExpressions.Regex.IsMatch(nickname, @"^[A-Za-z0-9_.]+$"))
            {
                errorMessage = "Nickname can only contain letters, numbers, underscores (_) and dots (.)";
                return false;
            }

            // 4. Kiểm tra nickname đã tồn tại chưa
            if (TestExistingNicknames.Contains(nickname.ToLower()))
            {
                errorMessage = "This nickname is already taken.";
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Places the avatar-selection screen at the LoginScreen's world position with a fixed
        /// small scale, then turns it toward the camera once the show call completes.
        /// </summary>
        private async void TransitionToSelectDefaultAvatar()
        {
            var targetPosition = _screenManager.GetScreen<LoginScreen>().gameObject.transform.position;

            var config = new ScreenConfig()
                .GetBuilder()
                .WithPosition(targetPosition)
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();
            
            var selectAvatarDefaultScreen = await _screenManager.Show<SelectAvatarDefaultScreen>(config: config);
            _screenManager.DisplayUIFacingCamera(selectAvatarDefaultScreen.gameObject, 1);
        }
        #endregion

        #region Sign In
        
        /// <summary>
        /// The fade and the background resize start together; LoginPanel is shown only after the
        /// 0.25 s fade-out completes, while the resize runs for 0.5 s.
        /// </summary>
        private void OnClickBackToSignIn()
        {
            _nickNameCanvasGroup.DOFade(0f, 0.25f).OnComplete(ShowLoginPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignInPanelSize, 0.5f);
        }

        private async void ShowLoginPanel()
        {
            // Shown under the same parent as this panel, then faded in.
            var signInPanel = await _panelManager.Show<LoginPanel>(transform.parent);             
            signInPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        }
        #endregion

        #region BG UI Responsive
        /// <summary>
        /// Returns the cached background if there is one; otherwise it looks up the nearest
        /// LoginWindow among the parents. A failed lookup logs a warning and returns null without
        /// caching, so the next call searches again.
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
        /// <summary>
        /// Id of the tooltip whose 10 s timer is pending; the timer resets state only if this still
        /// matches.
        /// </summary>
        private string _currentTooltip;
        private string _lastTooltipId;
        /// <summary>
        /// Counts clicks on the same tooltip id; reaching 2 closes the popup instead of reopening
        /// it.
        /// </summary>
        private int _clickCount;
        /// <summary>
        /// Example: the first click on Nickname sets the count to 1 and shows the popup. A second
        /// click before the popup closes or times out makes the count 2, hides the popup and resets
        /// everything. A click on another id restarts the count at 1.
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
            // Removing before adding keeps the handler subscribed only once if the manager returns
            // the same popup instance again.
            loginTooltipPopup.OnActionPopupHide -= OnListenerPopupHide;
            loginTooltipPopup.OnActionPopupHide += OnListenerPopupHide;
            // Đặt thời gian tự đóng
            _currentTooltip = tooltipId;
            await Task.Delay(TimeSpan.FromSeconds(10));
            // A newer tooltip shown during the wait changes _currentTooltip, so this older timer
            // leaves the newer state alone.
            if (_currentTooltip == tooltipId)
            {
                _currentTooltip = null;
                _lastTooltipId = null;
                _clickCount = 0;
            }
        }

        /// <summary>
        /// Called when the popup hides itself, so the next click counts as a fresh first click.
        /// </summary>
        private void OnListenerPopupHide()
        {
            _currentTooltip = null;
            _lastTooltipId = null;
            _clickCount = 0;
        }
        
        /// <summary>
        /// Exposed through UnityWeld's Binding attribute so the view can call it; 32 is the popup's
        /// y position.
        /// </summary>
        [Binding]
        public void ShowTooltipNickname()
        {
            ShowTooltip("Nickname is your display name in the system. This name can be seen or searched by others.", 32, "Nickname");
        }


        #endregion
        
    }
}
