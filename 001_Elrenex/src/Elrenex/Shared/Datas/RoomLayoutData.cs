using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elrenex.Shared.Datas
{
    /// <summary>A world's layout (layoutModel.json): its environments, root entities and player spawn points.</summary>
    [Serializable]
    public class RoomLayoutData
    {
        public List<EnvironmentData> Environments;
        public List<EntityData> Entities;
        public List<Vector3> Spawnpoints;

        /// <summary>How many downloadable resources the layout holds: each environment's scene and every entity (root or in an environment) with a resource.</summary>
        public int CalculateResourcesCount()
        {
            int count = Entities?.Count(e => e?.Resource != null && !string.IsNullOrEmpty(e.Resource.key)) ?? 0;
            foreach (var environment in Environments ?? new List<EnvironmentData>())
            {
                if (environment == null) continue;
                if (environment.Scene != null && !string.IsNullOrEmpty(environment.Scene.key)) count++;
                count += environment.Entities?.Count(e => e?.Resource != null && !string.IsNullOrEmpty(e.Resource.key)) ?? 0;
            }
            return count;
        }
    }
}
