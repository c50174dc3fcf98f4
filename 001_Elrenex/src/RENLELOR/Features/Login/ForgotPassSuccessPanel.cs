/*
 * Shows the message passed in as panel data after a password reset request, and lets the user go
 * back to sign-in. The back button fades this panel's CanvasGroup out. ShowSignUpPanel then opens
 * LoginPanel under the same parent and fades it in, while the shared background window resizes to
 * the sign-in size.
 */
using System;
using DG.Tweening;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using RENLELOR.Features.Loading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;
using UnityWeld.Binding;

namespace RENLELOR.Features.Login
{
    [Binding]
    [Injectable(scope: Scope.CLIENT_ROOT)]
    public class ForgotPassSuccessPanel : Panel
    {
        #region UI Fields
        [SerializeField]
        private TextMeshProUGUI _uiTextMessage;
        
        [SerializeField]
        private Button _btnBackToSignIn;
        #endregion
        
        private CanvasGroup _forgotPassSuccessCanvasGroup;
        private RectTransform _cachedBGWindow;
        
        /// <summary>
        /// Fills the message from the data given when the panel was shown; ForgotPasswordPanel
        /// passes the reset result message this way.
        /// </summary>
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
            _uiTextMessage.text = data.ToString();
        }
        
        #region Unity Lifecycle
        private void Start()
        {
            // Cached here for the back button; if the object has no CanvasGroup, the back button
            // only logs an error and does nothing else.
            _forgotPassSuccessCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            _btnBackToSignIn.onClick.AddListener(OnClickBackToSignIn);
        }


        #endregion
        
        #region Sign In
        
        private void OnClickBackToSignIn()
        {
            if (_forgotPassSuccessCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }
            _forgotPassSuccessCanvasGroup.DOFade(0f, 0.25f).OnComplete(ShowSignUpPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignInPanelSize, 0.5f);
        }

        private async void ShowSignUpPanel()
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
    }
}
