using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Marks an entity as a volumetric light beam.
    /// </summary>
    public struct BeamTag : IComponentData
    {

    }
}
