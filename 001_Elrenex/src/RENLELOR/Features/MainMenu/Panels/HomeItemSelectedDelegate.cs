/*
 * Callback receiving a selected home category list row cell view.
 */
namespace RENLELOR.Features.MainMenu.Panels
{
    public delegate void HomeItemSelectedDelegate(HomeCategoryListRowCellView rowCellView);
}
