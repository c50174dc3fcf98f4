/*
 * Callback receiving a selected invite friend column cell view.
 */
namespace RENLELOR.Features.MainMenu.Profiles
{
    public delegate void InviteFriendSelectedDelegate(InviteFriendItemColCellView colCellView);
}
