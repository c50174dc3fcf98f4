/*
 * Declares an empty avatar panel type whose behaviour comes entirely from its
 * TORREBEX.UI.Components.Panel base class.
 */
#region System

using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar;
using Elrenex.Core;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu.Profiles;

#endregion

namespace RENLELOR.Features.MainMenu.Avatars
{
    public class AvatarPanel : TORREBEX.UI.Components.Panel
    {

    }
}
