/*
 * A centre window with no behaviour of its own, registered in the client root scope.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class CenterWindow : Window
    {
       
    }
}
