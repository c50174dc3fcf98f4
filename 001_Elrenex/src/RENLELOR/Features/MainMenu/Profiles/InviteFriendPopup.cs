/*
 * Popup that forwards its config to the invite controller once the base config is applied. A world
 * invite body passes the world id and name; an avatar invite body passes the shared avatar id with
 * no name. The config title is passed as dataType, and content of any other type produces no Show
 * call.
 */
using TORREBEX.UI.Components;
using Elrenex.Service.Avatar.Types;
using Elrenex.Shared.Datas;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class InviteFriendPopup : Popup
    {
        [SerializeField] private InviteFriendPopupController _inviteFriendPopupController;
        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            if (config.Content is WorldInviteBody contentWorld)
            {
                SetUpInvitePopup(config.Title, contentWorld.WorldId, contentWorld.WorldName);
            }
            if (config.Content is AvatarInviteBody contentAvatar)
            {
                SetUpInvitePopup(config.Title, contentAvatar.ShareAvatarId);
            }
        }

        public void SetUpInvitePopup(string dataType, string idObjectInvited, string nameObjectInvited = null)
        {
            _inviteFriendPopupController.Show(dataType, idObjectInvited, nameObjectInvited);
        }
    }
}
