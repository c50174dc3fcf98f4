/*
 * Registers a static method for Unity to call once, after all assemblies have loaded.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public static class BeamGpuDataContractDebug
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void ValidateOnLoad()
        {
        }
    }
}
