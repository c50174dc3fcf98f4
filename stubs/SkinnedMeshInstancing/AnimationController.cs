// Stand-in for the GPU skinned-mesh instancing library's AnimationController: a baked skeleton and its clips.
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class AnimationController
    {
        public string name;
        public int[] bone_parents;
        public string[] bone_names;
        public int[] BoneLODLevels;
        public Animation[] animations;
        public BoneAnimation[] bone_animations;
        public RuntimeAnimatorController unity_controller;

        /// <summary>The library packs the tracks for the GPU here; nothing is drawn, so nothing is packed.</summary>
        public void Initialize() { }
    }
}
