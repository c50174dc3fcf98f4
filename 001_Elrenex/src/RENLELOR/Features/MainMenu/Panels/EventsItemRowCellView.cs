/*
 * Callback receiving an event row cell view on selection.
 */
namespace RENLELOR.Features.MainMenu.Panels
{
    public delegate void EventSelectedDelegate(EventItemRowCellView rowCellView);
}
