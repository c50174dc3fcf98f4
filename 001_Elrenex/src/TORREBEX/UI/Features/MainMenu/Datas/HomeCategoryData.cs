/*
 * Selection-change callback taking a single bool value.
 */
using RENLELOR.Features.MainMenu.Panels;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public delegate void SelectedChangedDelegate(bool val);
}
