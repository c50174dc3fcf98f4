using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// The skybox material, as an addressable resource.
    /// </summary>
    [Serializable]
    public class SkyboxSettingsData
    {
        public ResourceData resource;
    }
}
