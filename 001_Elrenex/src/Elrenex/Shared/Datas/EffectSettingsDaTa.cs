using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A weather particle effect: its prefab resource and the particle values set on it.
    /// </summary>
    [Serializable]
    public class EffectSettingsDaTa
    {
        public ResourceData resource;
        public float Lifetime;
        public float Speed;
        public float Size;
        public float GravityModifier;
        public float StartDelay;
        public string Color;
        public float EmissionRate;
    }
}
