/*
 * Confirm popup for profile actions that also shows an icon and a title taken from the
 * PopupConfig, and reports a cancel to OnActionConfirm subscribers as false before hiding itself.
 */
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfileConfirmPopup : ConfirmPopup
    {
        [SerializeField] private Image _image;
        [SerializeField] private TextMeshProUGUI _title;

        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            _image.sprite = config.Icon;
            _title.text = config.Title;
        }

        /// <summary>
        /// Invoking with false lets a subscriber such as InviteFriendPopupController detach and
        /// skip its action; the hide is also awaited here.
        /// </summary>
        public override async void OnClickCancel()
        {
            OnActionConfirm?.Invoke(false);
            await _popupManager.Hide<ProfileConfirmPopup>();
        }
    }
}
