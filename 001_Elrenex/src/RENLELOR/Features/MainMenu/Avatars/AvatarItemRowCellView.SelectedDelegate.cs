/*
 * Callback receiving the avatar row cell view that was selected.
 */
namespace RENLELOR.Features.MainMenu.Avatars
{
    public delegate void AvatarSelectedDelegate(AvatarItemRowCellView rowCellView);
}
