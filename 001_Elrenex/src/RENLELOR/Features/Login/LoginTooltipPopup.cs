/*
 * Tooltip popup that takes its text from the popup config and grows its background to fit.
 * ApplyConfig routes config.Message through SetMessage. HidePopup raises OnActionPopupHide only
 * after the popup manager has finished hiding the popup.
 */
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using UnityEngine;


namespace RENLELOR.Features.Login
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class LoginTooltipPopup: Popup
    {
        [SerializeField] private RectTransform backgroundRect;
        [SerializeField] private TMPro.TextMeshProUGUI _txtMessage;
        private float _padding = 20f;
        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            SetMessage(config.Message);
        }
        public void SetMessage(string msg)
        {
            Message = msg;
            _txtMessage.text = Message;
            UpdateTooltipSize();
        }
        
        private void UpdateTooltipSize()
        {
            float preferredHeight = _txtMessage.preferredHeight;
            Vector2 size = backgroundRect.sizeDelta;
            // Height becomes the text's preferred height plus 20 of padding, so 48 becomes 68;
            // width is left unchanged.
            size.y = preferredHeight + _padding;
            backgroundRect.sizeDelta = size;
        }
        public event System.Action OnActionPopupHide;
        public async void HidePopup()
        {
            await _popupManager.Hide<LoginTooltipPopup>();
            OnActionPopupHide?.Invoke();
        }
    }
}
