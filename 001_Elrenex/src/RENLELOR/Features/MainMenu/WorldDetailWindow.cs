/*
 * Declares a window type that adds nothing to its Window base.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu
{
    public class WorldDetailWindow : Window
    {
        
    }
}
