/*
 * Concrete environment registered for injection at client-root scope; Setup stores the data and
 * builds an EnvironmentController from itself plus the two injected managers.
 */
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using VContainer;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class Environment : BaseEnvironment
    {
        [Inject] private GlobalSettingsManager globalSettingsManager;
        [Inject] private SoundsManager soundsManager;

        public override void Setup(EnvironmentData environmentData)
        {
            this.environmentData = environmentData;

            // Relies on the injected fields already being set, and each call replaces any earlier
            // controller.
            environmentController = new EnvironmentController(this, globalSettingsManager, soundsManager!);
        }
    }
}
