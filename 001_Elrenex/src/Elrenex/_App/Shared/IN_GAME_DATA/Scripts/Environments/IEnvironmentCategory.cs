using System;
using System.Threading.Tasks;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// One category (light, weather, skybox...) of an environment, enabled and disabled as a unit.
    /// </summary>
    public interface IEnvironmentCategory
    {
        Task EnableAsync(Action onComplete = null);
        Task DisableAsync(Action onComplete = null);
    }
}
