using System;
using System.Collections.Generic;

namespace Elrenex.Features.Client.StageLight
{
    /// <summary>The beam shape settings of one environment.</summary>
    [Serializable]
    public class LightBeamConfig
    {
        public string environmentId;
        public List<FieldPropertiesLightBeamConfig> fieldProperties = new List<FieldPropertiesLightBeamConfig>();
    }
}
