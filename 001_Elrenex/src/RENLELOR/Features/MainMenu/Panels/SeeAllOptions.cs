/*
 * Callback taking a single category item string for showing all.
 */
namespace RENLELOR.Features.MainMenu.Panels
{
    public delegate void ShowAllDelegate(string categoryItem);
}
