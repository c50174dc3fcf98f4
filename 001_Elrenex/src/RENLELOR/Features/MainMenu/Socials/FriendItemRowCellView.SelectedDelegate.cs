/*
 * Callback receiving the friend row cell view that was selected.
 */
namespace RENLELOR.Features.MainMenu.Socials
{
    public delegate void FriendSelectedDelegate(FriendItemRowCellView rowCellView);
}
