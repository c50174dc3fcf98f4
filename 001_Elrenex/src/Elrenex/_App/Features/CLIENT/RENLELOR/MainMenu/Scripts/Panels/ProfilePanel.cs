/*
 * Declares an empty Panel subclass marked for UnityWeld binding and for Injectable registration at
 * CLIENT_ROOT scope.
 */
using Elrenex.Core.Ioc;
using UnityWeld.Binding;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Panels
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfilePanel : TORREBEX.UI.Components.Panel
    {
        
    }
}
