// Stand-in for Fusion HandsSync addon's BonesStateScriptableObject: default bone positions by bone id.
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.HandsSync
{
    public class BonesStateScriptableObject : ScriptableObject
    {
        public Dictionary<HandSynchronizationBoneId, Vector3> bonePositionsByBoneId = new Dictionary<HandSynchronizationBoneId, Vector3>();
    }
}
