/*
 * Panel shown after sign-up that displays the received data as its message and switches back to
 * LoginPanel from its back button. A click fades this panel's CanvasGroup out over 0.25 s while
 * resizing the parent LoginWindow's background to LoginPanelSizeConfig.SignInPanelSize over 0.5 s.
 * When the fade completes, LoginPanel is shown under the same parent and faded in.
 */
using System;
using DG.Tweening;
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityWeld.Binding;

namespace RENLELOR.Features.Login
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class SignUpSuccessPanel : Panel
    {
        [SerializeField] private Button _btnBackToSignIn;
        [SerializeField] private TMPro.TextMeshProUGUI _textNotification;

        private CanvasGroup _forgotPassSuccessCanvasGroup;

        private RectTransform? _cachedBGWindow;
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
            _textNotification.text = data.ToString();
            
        }

        private void Start()
        {
            // The CanvasGroup is looked up once here; if it is missing, the click handler logs an
            // error and does nothing.
            _forgotPassSuccessCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            _btnBackToSignIn.onClick.AddListener( OnClickBackToSignIn);
        }

        private void OnClickBackToSignIn()
        {
            if (_forgotPassSuccessCanvasGroup == null)
            {
                LogHelper.LogError("Can not find CanvasGroup component at gameObject " + gameObject.name);
                return;
            }

            _forgotPassSuccessCanvasGroup.DOFade(0f, 0.25f).OnComplete( ShowSignUpPanel);
            GetBGWindow().DOSizeDelta(LoginPanelSizeConfig.SignInPanelSize,0.5f);
        }

        private async void ShowSignUpPanel()
        {
            var loginPanel = await _panelManager.Show<LoginPanel>(transform.parent, false, false, null, true);
            loginPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
            
        }
        
        private RectTransform GetBGWindow()
        {
            // Only a non-null background is reused, so a failed lookup is retried on the next
            // call.
            if (_cachedBGWindow != null)
                return _cachedBGWindow;

            // Searches this object and its ancestors for the hosting LoginWindow.
            var parentWindow = gameObject.GetComponentInParent<LoginWindow>();
            if (parentWindow == null)
            {
                LogHelper.LogWarning("Can not find LoginWindow!");
                return null;
            }

            _cachedBGWindow = parentWindow.GetRectTransformBG();
            if (_cachedBGWindow == null)
            {
                LogHelper.LogWarning("Can not find RectTransform!!!");
                return null;
            }

            return _cachedBGWindow;
        }
    }
}
