/*
 * Yes/no popup that shows the config's message and reports the choice through OnActionConfirm:
 * true on confirm, false on cancel. Cancel also hides the popup through the popup manager, while
 * confirm only invokes the callback.
 */
using System;
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.Popups
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class ConfirmPopup : Popup
    {
        public Action<bool> OnActionConfirm;
        
        [SerializeField] private TextMeshProUGUI _txtMessage;
        [SerializeField] private Button _btnConfirm;
        [SerializeField] private Button _btnCancel;
        
        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            _txtMessage.text = config.Message;
        }
        
        private void OnEnable()
        {
            _btnConfirm.onClick.AddListener(OnClickConfirm);
            _btnCancel.onClick.AddListener(OnClickCancel);
        }
        /// <summary>
        /// OnActionConfirm is cleared on each disable, so a caller must subscribe again every time
        /// the popup is shown. Adding listeners on enable and removing them on disable keeps one
        /// listener per button.
        /// </summary>
        private void OnDisable()
        {
            OnActionConfirm = null;
            _btnConfirm.onClick.RemoveListener(OnClickConfirm);
            _btnCancel.onClick.RemoveListener(OnClickCancel);
        }
        
        /// <summary>
        /// The callback runs before the hide is awaited.
        /// </summary>
        public virtual async void OnClickCancel()
        {
            OnActionConfirm?.Invoke(false);
            await _popupManager.Hide<ConfirmPopup>();
        }
        
        private void OnClickConfirm()
        {
            OnActionConfirm?.Invoke(true);
        }
    }
}
