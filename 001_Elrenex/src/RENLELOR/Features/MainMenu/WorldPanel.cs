/*
 * Empty panel marked for UnityWeld binding and registered for injection in the client root scope.
 */
using UnityEngine;
using UnityWeld.Binding;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu;
using Elrenex.Core.Ioc;

namespace RENLELOR.Features.MainMenu
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class WorldPanel : Panel
    {
    }
}
