#region System

using Elrenex._App.Features.CLIENT.Scripts.ElrenexRse.UI.Components.TopBars;
using Elrenex.Feature.Client.AvatarSelection;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar;
using Elrenex.Core;
using Elrenex._App.Features.CLIENT.Features.Popups;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using TORREBEX.UI.Shared;
using RENLELOR.Features.MainMenu.MyWorlds;
using RENLELOR.Features.MainMenu.Profiles;

#endregion

namespace RENLELOR.Features.MainMenu.Avatars
{
    /// <summary>
    /// Panel that hosts the avatar picker; all behavior is inherited from the base Panel.
    /// </summary>
    public class AvatarPanel : TORREBEX.UI.Components.Panel
    {

    }
}
