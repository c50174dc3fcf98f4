/*
 * Callback receiving a selected home categories row cell view.
 */
namespace RENLELOR.Features.MainMenu.Panels
{
    public delegate void SelectedDelegate(HomeCategoriesRowCellView rowCellView);
}
