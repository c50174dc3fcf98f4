/*
 * Declares the login panel as an injectable panel in the client-root scope, with no members of its
 * own. The other login panels show it by type through the panel manager when going back to
 * sign-in.
 */
using DG.Tweening;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using RENLELOR.Features.Loading;
using Elrenex.Api;
using Elrenex.Api.Id;
using Elrenex.Api.Id.Types;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Service.Avatar;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityWeld.Binding;
using Elrenex.Core.Settings;
using UnityEngine.Serialization;
using Elrenex.Core.Localization.Runtime;

namespace RENLELOR.Features.Login
{
    [Injectable(scope: Scope.CLIENT_ROOT)]
    public class LoginPanel : Panel
    {
        
    }
}
