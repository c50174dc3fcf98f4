/*
 * Empty panel type for the home view.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu
{
    public class HomePanel : Panel
    {
    }
}
