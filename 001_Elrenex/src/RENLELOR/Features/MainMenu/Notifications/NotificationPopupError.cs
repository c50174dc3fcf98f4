/*
 * A ConfirmPopup that also shows a title and an icon. Cancel reports false through OnActionConfirm
 * and then hides this popup type.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Notifications
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationPopupError : ConfirmPopup
    {
        [SerializeField] private TextMeshProUGUI txtTitle;
        [SerializeField] private Image image;

        public override async void OnClickCancel()
        {
            // Listeners hear the refusal before the hide starts.
            OnActionConfirm?.Invoke(false);
            await _popupManager.Hide<NotificationPopupError>();
        }

        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            // An empty title or a null icon leaves the text or sprite shown last time unchanged.
            if (!string.IsNullOrEmpty(config.Title))
            {
                txtTitle.text = config.Title;
            }
            
            if(config.Icon != null)
            {
                image.sprite = config.Icon;
            }
        }
    }
}
