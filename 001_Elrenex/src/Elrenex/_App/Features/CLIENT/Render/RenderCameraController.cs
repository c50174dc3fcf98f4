/*
 * A Unity component whose only member is a GlobalSettingsManager field, which VContainer fills
 * through the [Inject] attribute when the component is injected.
 */
#region using

using System.Runtime.CompilerServices;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Fog;
using Elrenex.Core.Settings.Time;
using Elrenex.Shared.Utils;
using UnityEngine;
using UnityEngine.Events;
using VContainer;

#endregion

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderCameraController : MonoBehaviour
    {
        [Inject] private GlobalSettingsManager _globalSettingsManager;
    }
}
