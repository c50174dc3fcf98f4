/*
 * A settings panel registered for client-root injection, whose Initialize only runs the base Panel
 * initialization.
 */
using Elrenex.Core.Ioc;

using TORREBEX.UI.Components;

using UnityEngine;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingPanel : Panel
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
