/*
 * Injectable client-root panel that adds nothing to Panel; Initialize only calls the base.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu.Settings
{

    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationPanel : Panel
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
