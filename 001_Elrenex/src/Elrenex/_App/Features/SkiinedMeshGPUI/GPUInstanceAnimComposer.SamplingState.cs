using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public partial class GPUInstanceAnimComposer
    {
        /// <summary>Where Configure's random floor points are kept for the instancer.</summary>
        private List<Vector3> spawnPositions = new List<Vector3>();

        /// <summary>The bake in progress: set by StartComposing, advanced one frame per Update.</summary>
        private sampling_args s_args = new sampling_args();

        class sampling_args
        {
            public Animator animator;
            public Dictionary<Transform, int> t_pivs;
            public List<Transform> desired_bones;
            public List<BonePose> bind_poses;
            public Transform root;
            public AnimationController anim_controller;
            public List<temp_animation> animations;
            public int animations_i;
            public int times_i;
        }
    }
}
