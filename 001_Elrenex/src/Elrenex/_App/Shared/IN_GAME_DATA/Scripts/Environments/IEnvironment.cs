using System.Collections.Generic;
using Elrenex.Shared.Datas;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// One venue environment: its data, its controller and its categories by type.
    /// </summary>
    public interface IEnvironment
    {
        EnvironmentData EnvironmentData { get; }
        IEnvironmentController EnvironmentController { get; }
        Dictionary<TypeEnvironment, IEnvironmentCategory> Categories { get; }
    }
}
