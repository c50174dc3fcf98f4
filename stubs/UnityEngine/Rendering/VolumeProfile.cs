// Stand-in for UnityEngine.Rendering.VolumeProfile: the volume components of a post-processing volume.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public bool Has<T>() where T : VolumeComponent => TryGet<T>(out _);

        /// <summary>
        /// Ignores overrides and allows duplicate types, where Unity sets overrideState and throws.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }
}
