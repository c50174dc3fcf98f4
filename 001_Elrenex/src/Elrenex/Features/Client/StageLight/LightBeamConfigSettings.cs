using System.Collections.Generic;
using UnityEngine;

namespace Elrenex.Features.Client.StageLight
{
    /// <summary>
    /// Beam shape settings per environment (asset "LightBeamPropertiesConfig"). Each entry holds
    /// the cone values of every beam shape for one environment id.
    /// </summary>
    [CreateAssetMenu(fileName = "LightBeamPropertiesConfig", menuName = "Elrenex/StageLight/Light Beam Config Settings")]
    public class LightBeamConfigSettings : ScriptableObject
    {
        public List<LightBeamConfig> Configs = new List<LightBeamConfig>();
    }
}
