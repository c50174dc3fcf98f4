/*
 * Screen type for world loading whose data handling defers entirely to the base Screen.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.Loading
{
    public class LoadingWorldProgressScreen : Screen
    {
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
        }
    }
}
