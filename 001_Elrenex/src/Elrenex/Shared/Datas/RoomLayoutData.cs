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
    }
}
