using System;
using System.Collections.Generic;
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

        /// <summary>How many entities, at the root and in the environments, name a resource to download.</summary>
        public int CalculateResourcesCount()
        {
            int count = 0;
            foreach (var entity in Entities ?? new List<EntityData>())
            {
                if (!string.IsNullOrEmpty(entity?.Resource?.key)) count++;
            }
            foreach (var environment in Environments ?? new List<EnvironmentData>())
            {
                foreach (var entity in environment?.Entities ?? new List<EntityData>())
                {
                    if (!string.IsNullOrEmpty(entity?.Resource?.key)) count++;
                }
            }
            return count;
        }
    }
}
