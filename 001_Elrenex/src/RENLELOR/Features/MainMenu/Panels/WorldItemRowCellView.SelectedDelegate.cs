/*
 * Callback receiving the world row cell view that was selected.
 */
namespace RENLELOR.Features.MainMenu.Panels
{
    public delegate void WorldSelectedDelegate(WorldItemRowCellView rowCellView);
}
