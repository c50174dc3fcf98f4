/*
 * Bakes every animation clip on a model's Animator into per-bone keyframe tracks, then rebuilds
 * the model as a GPU-skinned object. Start validates the hierarchy, and StartComposing fills the
 * shared s_args state: the ordered skeleton, a map from bone to index, the bind poses, empty
 * tracks and an AnimationController. Update then samples one frame per call, clip by clip. After
 * the last sample, SaveGPUPrefab recreates the skeleton, merges identical tracks, copies each
 * skinned mesh with bone data packed into UV channel 1, and hands the result to
 * SkinnedMeshGPUInstancing. Configure has to run before Start for its model to be the one
 * validated and baked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public partial class GPUInstanceAnimComposer : MonoBehaviour
    {
        /// <summary>
        /// Root of the hierarchy to bake. Validation requires exactly one Animator under it, and
        /// clips are sampled onto this object.
        /// </summary>
        [SerializeField] private GameObject model;
        /// <summary>
        /// A value of zero or less means 30 samples per second. Any positive value sets the
        /// interval between samples to 1/value.
        /// </summary>
        [SerializeField] private int samples_per_second = -1;

        /// <summary>
        /// Gates Update. StartComposing sets it, and it is cleared after the last sample of the
        /// last clip.
        /// </summary>
        private bool is_sampling;
        public GameObject floor;
        public bool moveAlongPath = true;

        /// <summary>
        /// Maps each source material to its converted instanced material, so renderers that share a
        /// source also share one converted material. Filled only by GetInstancedMaterial.
        /// </summary>
        private readonly Dictionary<Material, Material> instancedMaterialCache = new Dictionary<Material, Material>();

        /// <summary>
        /// Name suffixes matched against upper-cased renderer names to pick a LOD. Its length of
        /// five caps LODGroup counts and gives the default bone LOD level of 4.
        /// </summary>
        private string[] LODStr = new string[] { "LOD0", "LOD1", "LOD2", "LOD3", "LOD4" };
        private Quaternion modelRotationOffset = Quaternion.identity;
        private float modelScale = 1f;

        /// <summary>
        /// A null spawnPositions becomes an empty list, a null rotation becomes identity, and the
        /// scale is clamped to at least 0.001 so it never reaches zero or goes negative.
        /// </summary>
        public void Configure(
            GameObject model,
            GameObject floor,
            List<Vector3> spawnPositions,
            bool moveAlongPath,
            int samplesPerSecond = -1,
            Quaternion? modelRotationOffset = null,
            float modelScale = 1f)
        {
            this.model = model;
            this.floor = floor;
            this.spawnPositions = spawnPositions ?? new List<Vector3>();
            this.moveAlongPath = moveAlongPath;
            this.samples_per_second = samplesPerSecond;
            this.modelRotationOffset = modelRotationOffset ?? Quaternion.identity;
            this.modelScale = Mathf.Max(0.001f, modelScale);
        }

        /// <summary>
        /// Per-clip bake buffer. bone_animations is indexed by the bone's value in t_pivs, and
        /// frame_times holds the sample times that Update walks through.
        /// </summary>
        class temp_animation
        {
            public BoneAnimation[] bone_animations;
            public string name;
            public List<float> frame_times;
        }

        #region Validation

        /// <summary>
        /// On failure only a warning is logged. is_sampling stays false, so Update does nothing.
        /// </summary>
        void Start()
        {
            if (!ValidateInput())
            {
                return;
            }
            StartComposing();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure with a warning. Later code
        /// relies on these rules: one Animator, uniquely named clips, renderers that share a root
        /// bone, unique bone names, and at most one GPUSkeletonLODComponent.
        /// </summary>
        private bool ValidateInput()
        {
            if (model == null)
            {
                Debug.LogWarning("Model GameObject is null.");
                return false;
            }

            Animator[] anims = model.GetComponentsInChildren<Animator>();
            if (anims == null || anims.Length != 1)
            {
                Debug.LogWarning("Must have exactly one Animator component in model hierarchy.");
                return false;
            }

            Animator anim = anims[0];
            if (anim.runtimeAnimatorController == null)
            {
                Debug.LogWarning("No animation controller found.");
                return false;
            }

            if (anim.runtimeAnimatorController.animationClips == null || anim.runtimeAnimatorController.animationClips.Length == 0)
            {
                Debug.LogWarning("No animation clips found.");
                return false;
            }


            // Clips longer than 1000 seconds are rejected, which also bounds how many frames
            // InitializeAnimations creates.
            if (anim.runtimeAnimatorController.animationClips.Any(x => x.length > 1000.0f))
            {
                Debug.LogWarning("Animation clip exceeds 1000 seconds.");
                return false;
            }

            // Clip names become the names of the baked animations, so duplicates would be
            // indistinguishable.
            if (anim.runtimeAnimatorController.animationClips.Select(x => x.name).ToHashSet().Count != anim.runtimeAnimatorController.animationClips.Length)
            {
                Debug.LogWarning("All animation clips must have unique names.");
                return false;
            }

            List<SkinnedMeshRenderer> skinned_meshes = GetOrderedSkinnedMeshInChildren(model.transform);
            // GetOrderedSkinnedMeshInChildren returns null only when GetComponentsInChildren does,
            // so an empty model is caught by the count test.
            if (skinned_meshes == null || skinned_meshes.Count <= 0 || skinned_meshes.Any(x => x.bones == null || x.bones.Length == 0))
            {
                Debug.LogWarning("Must have at least one skinned mesh with bones.");
                return false;
            }

            // The ordering sorts transforms and then gathers the renderers back from each one, so
            // a shared transform would list its renderers more than once.
            if (skinned_meshes.Select(x => x.transform).ToHashSet().Count != skinned_meshes.Count)
            {
                Debug.LogWarning("Each skinned mesh must have its own GameObject.");
                return false;
            }

            // BuildSkeletonBones builds the root chain from the first renderer's root bone only,
            // so every renderer must agree on it.
            Transform root = skinned_meshes[0].rootBone;
            if (skinned_meshes.Any(x => x.rootBone != root))
            {
                Debug.LogWarning("All skinned meshes must have the same root bone.");
                return false;
            }
            // Collects the union of bones used by all renderers, which SaveGPUPrefab later
            // recreates by name.
            var unique_bones = new HashSet<Transform>();
            foreach (var skin in skinned_meshes)
            {
                foreach (var bone in skin.bones)
                {
                    unique_bones.Add(bone);
                }
            }
            var new_bones = SortByHierarchyDepth(unique_bones.ToList());
            if (new_bones.Select(x => x.name).ToHashSet().Count != new_bones.Count)
            {
                Debug.LogWarning("All bone names must be unique.");
                return false;
            }

            // This counts only bones referenced by skins. The root chain that BuildSkeletonBones
            // adds is not included.
            if (new_bones.Count > 256)
            {
                Debug.LogWarning("Too many bones (max 256).");
                return false;
            }

            LODGroup[] lodGroups = model.GetComponentsInChildren<LODGroup>();
            // A LODGroup with more levels than LODStr has suffixes cannot be mapped.
            if (lodGroups != null && lodGroups.Any(x => x.lodCount > LODStr.Length))
            {
                Debug.LogWarning("Maximum supported LOD count is 5.");
                return false;
            }

            GPUSkeletonLODComponent[] lodComps = model.GetComponentsInChildren<GPUSkeletonLODComponent>();
            // GetBoneLODs reads only the first component, so more than one would be ambiguous.
            if (lodComps != null && lodComps.Length > 1)
            {
                Debug.LogWarning("Only one GPUSkeletonLODComponent is allowed.");
                return false;
            }

            return true;
        }

        #endregion

        #region Compose

        /// <summary>
        /// CapturePose must run here, before Update starts sampling, because SampleAnimation moves
        /// the bones. The root is sorted_bones[0], the topmost entry of the root chain.
        /// </summary>
        private void StartComposing()
        {
            Animator anim = model.GetComponentsInChildren<Animator>()[0];
            List<SkinnedMeshRenderer> skinned_meshes = GetOrderedSkinnedMeshInChildren(model.transform);
            List<Transform> sorted_bones = BuildSkeletonBones(skinned_meshes);
            int[] bone_LODS = GetBoneLODs(sorted_bones);

            s_args.animator = anim;
            // Assigns each bone its position in sorted_bones. For example, [Hips, Spine, Head]
            // becomes {Hips:0, Spine:1, Head:2}. Every per-bone array in the bake uses these
            // indices.
            s_args.t_pivs = sorted_bones.Select((x, i) => (x, i)).ToDictionary(p => p.x, q => q.i);
            s_args.desired_bones = sorted_bones;
            // bind_poses shares the index order of sorted_bones, which lets SaveGPUPrefab and
            // NoneAnimation look poses up by bone index.
            s_args.bind_poses = sorted_bones.Select(CapturePose).ToList();
            s_args.root = sorted_bones[0];
            s_args.anim_controller = new AnimationController();

            s_args.animations = InitializeAnimations(anim, s_args.t_pivs);
            InitializeAnimationController(s_args.anim_controller, s_args.t_pivs, anim, s_args.root, bone_LODS);

            is_sampling = true;
        }

        /// <summary>
        /// If a GPUSkeletonLODComponent exists, it checks the bones and supplies their levels; an
        /// error yields a warning and null. Without one, every bone gets level 4, so
        /// RemapBoneIndexForLOD keeps all bones at LODs 0 to 4.
        /// </summary>
        private int[] GetBoneLODs(List<Transform> bones)
        {
            GPUSkeletonLODComponent[] lodComps = model.GetComponentsInChildren<GPUSkeletonLODComponent>();
            if (lodComps != null && lodComps.Length > 0)
            {
                string error;
                int[] lods = lodComps[0].VerifyAndRetrieveBoneLODS(bones.ToArray(), out error);
                if (error != null)
                {
                    Debug.LogWarning(error);
                    return null;
                }
                return lods;
            }

            return Enumerable.Repeat(LODStr.Length - 1, bones.Count).ToArray();
        }

        /// <summary>
        /// Builds the list of sample times for each clip. For example, at 4 samples per second
        /// (interval 0.25), a 1.0 s clip gives ceil(4)+1 = 5 times: 0, 0.25, 0.5, 0.75 and 1.0. A
        /// 0.9 s clip gives ceil(3.6)+1 = 5 candidates, but 1.0 exceeds the length and is dropped,
        /// so its last sample falls at 0.75. A zero-length clip gets the single time 0.
        /// </summary>
        private List<temp_animation> InitializeAnimations(Animator animator, Dictionary<Transform, int> t_pivs)
        {
            float sample_rate = samples_per_second <= 0 ? (1.0f / 30.0f) : (1.0f / samples_per_second);

            List<temp_animation> temp_anims = new List<temp_animation>();
            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            {
                temp_animation anim = new temp_animation();
                anim.name = clip.name;

                int frame_count = Mathf.CeilToInt(clip.length / sample_rate) + 1;

                List<float> times = new List<float>();
                for (int i = 0; i < frame_count; i++)
                {
                    float t = i * sample_rate;
                    // The ceiling can overshoot the clip length, so times past the end are
                    // filtered out.
                    if (t <= clip.length)
                    {
                        times.Add(t);
                    }
                }

                // Creates one empty track per bone, sized for this clip's sample count. Update
                // fills them.
                anim.bone_animations = Enumerable.Range(0, t_pivs.Count).Select(x => new BoneAnimation()).ToArray();
                foreach (KeyValuePair<Transform, int> item in t_pivs)
                {
                    anim.bone_animations[item.Value].Init(times.Count, clip.length);
                }

                anim.frame_times = times;
                temp_anims.Add(anim);
            }

            return temp_anims;
        }

        /// <summary>
        /// Fills the parent and name tables indexed by skeleton order. A bone gets -1 as its parent
        /// when it is the root, when it has no parent, or when its parent is outside the skeleton.
        /// Because BuildSkeletonBones lists the root chain first and then bones by depth, every
        /// non-negative parent index is smaller than its child's index.
        /// </summary>
        private void InitializeAnimationController(AnimationController group, Dictionary<Transform, int> t_pivs, Animator anim, Transform root, int[] bone_lods)
        {
            group.bone_parents = new int[t_pivs.Count];
            group.bone_names = new string[t_pivs.Count];
            group.name = anim.runtimeAnimatorController.name;
            group.BoneLODLevels = bone_lods;

            foreach (var item in t_pivs)
            {
                int parent_index = (item.Key.parent == null || !t_pivs.ContainsKey(item.Key.parent) || item.Key == root) ? -1 : t_pivs[item.Key.parent];
                group.bone_parents[item.Value] = parent_index;
                group.bone_names[item.Value] = item.Key.name;
                group.BoneLODLevels[item.Value] = bone_lods[item.Value];
            }
        }

        /// <summary>
        /// Bakes one sample per call. It poses the model at the current time, writes every bone's
        /// transform into frame times_i of its track, then advances to the next time or the next
        /// clip. Clips are read in animationClips order, which matches s_args.animations because
        /// both come from the same array. Two clips with 31 and 16 samples take 47 calls.
        /// </summary>
        private void Update()
        {
            if (!is_sampling)
            {
                return;
            }

            List<float> times = s_args.animations[s_args.animations_i].frame_times;
            AnimationClip clip = s_args.animator.runtimeAnimatorController.animationClips[s_args.animations_i];
            temp_animation bake_anim = s_args.animations[s_args.animations_i];

            float t = times[s_args.times_i];
            clip.SampleAnimation(model, t);

            foreach (KeyValuePair<Transform, int> item in s_args.t_pivs)
            {
                bake_anim.bone_animations[item.Value].Set(item.Key, s_args.times_i);
            }

            s_args.times_i++;
            if (s_args.times_i >= times.Count)
            {
                s_args.times_i = 0;
                s_args.animations_i++;
            }

            // Once every clip is sampled, the prefab is built. s_args is reset only afterwards,
            // because SaveGPUPrefab reads it.
            if (s_args.animations_i >= s_args.animator.runtimeAnimatorController.animationClips.Length)
            {
                this.is_sampling = false;
                SaveGPUPrefab(s_args.t_pivs);
                s_args = new sampling_args();

                Debug.Log("Animation composing completed.");
            }
        }

        /// <summary>
        /// Works in this order: recreate bones, parent the first bone under the new component,
        /// prepend the "none" animation, condense tracks, initialize the controller, build the
        /// meshes, attach the instancing component, then tear down.
        /// </summary>
        private void SaveGPUPrefab(Dictionary<Transform, int> t_pivs)
        {
            List<SkinnedMeshRenderer> skinned_meshes = GetOrderedSkinnedMeshInChildren(model.transform);

            List<Transform> new_bones = new List<Transform>();
            // Recreates each bone as a fresh GameObject in its bind pose. new_bones[parent] always
            // exists when read because every parent index is smaller than its child's.
            for (int i = 0; i < s_args.anim_controller.bone_parents.Length; i++)
            {
                GameObject bone_go = new GameObject(s_args.anim_controller.bone_names[i]);
                Transform bone = bone_go.transform;
                new_bones.Add(bone);

                int parent = s_args.anim_controller.bone_parents[i];
                if (parent >= 0)
                {
                    bone.SetParent(new_bones[parent]);
                }

                bone.localPosition = s_args.bind_poses[i].LocalPosition;
                bone.localRotation = s_args.bind_poses[i].LocalRotation;
                bone.localScale = s_args.bind_poses[i].LocalScale;
            }

            GameObject final_go = new GameObject(gameObject.name + "_GPUSkinnedMesh");
            GPUSkinnedMeshComponent c = final_go.AddComponent<GPUSkinnedMeshComponent>();
            // Only bone 0 is attached under the new object. Other bones with parent -1 keep no
            // parent.
            new_bones[0].SetParent(c.transform);

            // "none" takes index 0, so the baked clips move to indices 1 to n. It must be inserted
            // before CondenseAnimation so it appears in the controller.
            s_args.animations.Insert(0, NoneAnimation(t_pivs));

            CondenseAnimation(s_args.anim_controller, s_args.animations);
            s_args.anim_controller.Initialize();

            // A single placeholder LOD entry; ComposeMesh replaces the whole list.
            c.lods = new List<GPUSkinnedMeshComponent.GPUSkinnedMesh>();
            c.lods.Add(new GPUSkinnedMeshComponent.GPUSkinnedMesh());
            c.anim = s_args.anim_controller;
            c.anim.unity_controller = s_args.animator.runtimeAnimatorController;

            // Any array whose length is not exactly 5 is replaced with defaults that shrink from
            // 0.1 at LOD0 to 0.03 at LOD4.
            if (c.LOD_Radius_Ratios == null || c.LOD_Radius_Ratios.Length != 5)
            {
                c.LOD_Radius_Ratios = new float[5];
                float[] defaults = { 0.1f, 0.08f, 0.06f, 0.045f, 0.03f };
                for (int i = 0; i < c.LOD_Radius_Ratios.Length; i++)
                {
                    c.LOD_Radius_Ratios[i] = i < defaults.Length ? defaults[i] : defaults[defaults.Length - 1];
                }
            }

            ComposeMesh(c, skinned_meshes, new_bones, s_args.anim_controller);

            GameObject root = c.gameObject;

            // SetupConfig receives the controller's condensed animations, including "none" at
            // index 0.
            root.AddComponent<SkinnedMeshGPUInstancing>().SetupConfig(
                c,
                spawnPositions,
                floor,
                c.anim.animations,
                moveAlongPath,
                modelRotationOffset: modelRotationOffset,
                modelScale: modelScale);
            // Unity defers Destroy until the end of the frame, so the remaining lines still run.
            Destroy(gameObject);
            // Disables the renderer copies that ComposeMesh created under the new root.
            DisableSkinnedMeshRenderers(root);
            Debug.Log("GPU skinned mesh data created and passed to SkinnedMeshGPUInstancing.");
        }

        /// <summary>
        /// Disables all SkinnedMeshRenderer components in the given GameObject 
        /// and all of its children.
        /// </summary>
        /// <param name="go">The root GameObject whose skinned mesh renderers should be disabled.</param>
        private void DisableSkinnedMeshRenderers(GameObject go)
        {
            // Without the includeInactive argument, renderers on inactive objects are not returned
            // and so are not disabled.
            SkinnedMeshRenderer[] renderers = go.GetComponentsInChildren<SkinnedMeshRenderer>();

            if (renderers == null || renderers.Length == 0)
            {
                Debug.LogWarning("No SkinnedMeshRenderers found to disable.");
                return;
            }

            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }
        }


        /// <summary>
        /// Builds a one-frame clip of length 1.0 that holds the bind pose for every bone.
        /// SetBoneFrame writes it directly instead of sampling. It depends on s_args.bind_poses
        /// still being filled.
        /// </summary>
        private temp_animation NoneAnimation(Dictionary<Transform, int> t_pivs)
        {
            temp_animation anim = new temp_animation();
            anim.name = "none";
            anim.bone_animations = Enumerable.Range(0, t_pivs.Count).Select(x => new BoneAnimation()).ToArray();

            foreach (var item in t_pivs)
            {
                anim.bone_animations[item.Value].Init(1, 1.0f);
                SetBoneFrame(anim.bone_animations[item.Value], 0, s_args.bind_poses[item.Value]);
            }

            return anim;
        }

        /// <summary>
        /// Captures local position, rotation and scale, the space the recreated bones are rebuilt
        /// in.
        /// </summary>
        private BonePose CapturePose(Transform transform)
        {
            return new BonePose
            {
                LocalPosition = transform.localPosition,
                LocalRotation = transform.localRotation,
                LocalScale = transform.localScale
            };
        }

        /// <summary>
        /// Each frame takes 10 floats from the track's StartDataIndex: position xyz, rotation xyzw,
        /// then scale xyz. Frame 2 therefore starts at StartDataIndex + 20.
        /// </summary>
        private void SetBoneFrame(BoneAnimation animation, int index, BonePose pose)
        {
            int start = animation.StartDataIndex + 10 * index;
            animation.data[start + 0] = pose.LocalPosition.x;
            animation.data[start + 1] = pose.LocalPosition.y;
            animation.data[start + 2] = pose.LocalPosition.z;
            animation.data[start + 3] = pose.LocalRotation.x;
            animation.data[start + 4] = pose.LocalRotation.y;
            animation.data[start + 5] = pose.LocalRotation.z;
            animation.data[start + 6] = pose.LocalRotation.w;
            animation.data[start + 7] = pose.LocalScale.x;
            animation.data[start + 8] = pose.LocalScale.y;
            animation.data[start + 9] = pose.LocalScale.z;
        }

        /// <summary>
        /// Merges identical bone tracks across all animations into one shared array. Each animation
        /// keeps, per bone, an index into that array. Because "none" comes first, its tracks are
        /// stored first, and any later track that matches one already stored reuses its index. The
        /// search is linear over all stored tracks.
        /// </summary>
        private void CondenseAnimation(AnimationController group, List<temp_animation> animations)
        {
            group.animations = new Animation[animations.Count];
            List<BoneAnimation> bone_animations = new List<BoneAnimation>();

            for (int i = 0; i < animations.Count; i++)
            {
                temp_animation anim = animations[i];

                Animation final_anim = new Animation();
                final_anim.name = anim.name;
                final_anim.animations_indices = new int[anim.bone_animations.Length];

                for (int a = 0; a < anim.bone_animations.Length;)
                {
                    int existing_index = bone_animations.FindIndex(x => KeyFrameCompare(x, anim.bone_animations[a]));
                    if (existing_index >= 0)
                    {
                        final_anim.animations_indices[a] = existing_index;
                    }
                    else
                    {
                        final_anim.animations_indices[a] = bone_animations.Count;
                        bone_animations.Add(anim.bone_animations[a]);
                    }
                    a++;
                }

                group.animations[i] = final_anim;
            }

            group.bone_animations = bone_animations.ToArray();

            // Must run after group.bone_animations is assigned, because each animation resolves
            // its indices against that array.
            foreach (Animation anim in group.animations)
            {
                anim.InitializeBoneAnimationsArray(group);
            }
        }

        /// <summary>
        /// Tracks match only when their data arrays have the same length and every float is equal
        /// under Mathf.Approximately.
        /// </summary>
        private bool KeyFrameCompare(BoneAnimation a, BoneAnimation b)
        {
            if (a.data.Length != b.data.Length)
            {
                return false;
            }

            for (int i = 0; i < a.data.Length; i++)
            {
                if (!Mathf.Approximately(a.data[i], b.data[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sorts by depth first. Ties are broken by sibling index, which only orders children of
        /// one parent, and OrderBy is stable, so full ties keep their input order.
        /// </summary>
        private List<Transform> SortByHierarchyDepth(List<Transform> list)
        {
            return list.OrderBy(x => GetHierarchyDepth(x)).ThenBy(x => x.GetSiblingIndex()).ToList();
        }
        #endregion
        #region Build Skeleton
        /// <summary>
        /// Orders renderers by the depth of their transforms. The first renderer supplies the
        /// shared root bone, and the order decides mesh slot numbering in ComposeMesh.
        /// </summary>
        private List<SkinnedMeshRenderer> GetOrderedSkinnedMeshInChildren(Transform p)
        {
            SkinnedMeshRenderer[] renderers = p.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (renderers == null)
            {
                return null;
            }

            List<Transform> transforms = renderers.Select(x => x.transform).ToList();

            return SortByHierarchyDepth(transforms).SelectMany(x => x.GetComponents<SkinnedMeshRenderer>()).ToList();
        }

        /// <summary>
        /// Lists the chain from the root bone up to, but not including, the model, top first. It
        /// then appends the bones used by the skins, sorted by depth and skipping any already
        /// listed. For model/Armature/Hips with root Hips and skin bones [Hips, Spine, Leg], the
        /// result is [Armature, Hips, Spine, Leg].
        /// </summary>
        private List<Transform> BuildSkeletonBones(List<SkinnedMeshRenderer> skinnedMeshes)
        {
            List<Transform> bones = new List<Transform>();
            HashSet<Transform> seen = new HashSet<Transform>();

            Transform root = skinnedMeshes[0].rootBone;

            List<Transform> rootChain = new List<Transform>();
            Transform current = root;
            // If the root bone is not under the model, the walk goes on until a scene root.
            while (current != null && current != model.transform)
            {
                rootChain.Add(current);
                current = current.parent;
            }

            rootChain.Reverse();

            for (int i = 0; i < rootChain.Count; i++)
            {
                if (seen.Add(rootChain[i]))
                {
                    bones.Add(rootChain[i]);
                }
            }

            var unique_bones = skinnedMeshes.SelectMany(x => x.bones).Distinct().ToList();
            List<Transform> new_bones = SortByHierarchyDepth(unique_bones);

            for (int i = 0; i < new_bones.Count; i++)
            {
                if (seen.Add(new_bones[i]))
                {
                    bones.Add(new_bones[i]);
                }
            }

            return bones;
        }
        /// <summary>
        /// Maps each of a renderer's bone slots to that bone's index in the skeleton, and throws if
        /// a bone is missing. Slots beyond the renderer's own bones keep identity values. With
        /// bones [Spine, Hips] against skeleton [Armature, Hips, Spine], the remap is [2, 1, 2].
        /// </summary>
        private void CalcBoneMap(SkinnedMeshRenderer r, List<Transform> desired_bones, out int[] remap)
        {
            remap = new int[desired_bones.Count];
            for (int i = 0; i < remap.Length; i++)
            {
                remap[i] = i;
            }

            for (int a = 0; a < r.bones.Length; a++)
            {
                remap[a] = desired_bones.IndexOf(r.bones[a]);
                if (remap[a] < 0)
                {
                    throw new System.Exception("Bone remapping error.");
                }
            }
        }

        #endregion

        #region Compose Merged Skinned Mesh
        /// <summary>
        /// Copies elements into a new array of the same length. Null in gives null out.
        /// </summary>
        private T[] CopyArray<T>(T[] arr)
        {
            if (arr == null)
            {
                return null;
            }

            T[] new_array = new T[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                new_array[i] = arr[i];
            }
            return new_array;
        }

        /// <summary>
        /// The name's number is the current length of that LOD's skins list.
        /// </summary>
        private Mesh DeepCopy(Mesh m, int lod, GPUSkinnedMeshComponent c)
        {
            Mesh new_mesh = new Mesh();

            string name = m.name.Replace("(Clone)", "") + "_skin" + c.lods[lod].skins.Count + "_LOD" + lod;

            new_mesh.name = name;
            new_mesh.vertices = CopyArray(m.vertices);
            new_mesh.bindposes = CopyArray(m.bindposes);
            new_mesh.boneWeights = CopyArray(m.boneWeights);
            new_mesh.bounds = m.bounds;
            new_mesh.colors = CopyArray(m.colors);
            new_mesh.colors32 = CopyArray(m.colors32);
            new_mesh.hideFlags = m.hideFlags;
            new_mesh.indexFormat = m.indexFormat;
            new_mesh.normals = CopyArray(m.normals);
            new_mesh.tangents = CopyArray(m.tangents);
            new_mesh.subMeshCount = m.subMeshCount;
            // subMeshCount is set first because SetTriangles needs the submesh index to be in
            // range. Its default bounds recalculation replaces the bounds copied above.
            for (int i = 0; i < m.subMeshCount; i++)
            {
                new_mesh.SetTriangles(m.GetTriangles(i), i);
            }
            new_mesh.uv = CopyArray(m.uv);
            new_mesh.uv2 = CopyArray(m.uv2);
            new_mesh.uv3 = CopyArray(m.uv3);
            new_mesh.uv4 = CopyArray(m.uv4);
            new_mesh.uv5 = CopyArray(m.uv5);
            new_mesh.uv6 = CopyArray(m.uv6);
            new_mesh.uv7 = CopyArray(m.uv7);
            new_mesh.uv8 = CopyArray(m.uv8);

            return new_mesh;
        }

        /// <summary>
        /// Makes a sibling copy under new_parent that uses the recreated skeleton, instanced
        /// materials and a copied mesh, so later changes to UVs, bind poses and weights leave the
        /// source mesh untouched.
        /// </summary>
        private SkinnedMeshRenderer DeepCopy(SkinnedMeshRenderer r, int lod, Transform new_parent, GPUSkinnedMeshComponent c, List<Transform> new_bones, Transform new_root)
        {
            GameObject go = new GameObject(r.name.Replace("(Clone)", "") + "_LOD" + lod);
            SkinnedMeshRenderer new_smr = go.AddComponent<SkinnedMeshRenderer>();
            new_smr.transform.SetParent(new_parent);
            new_smr.transform.localPosition = r.transform.localPosition;
            new_smr.transform.localRotation = r.transform.localRotation;
            new_smr.transform.localScale = r.transform.localScale;

            new_smr.allowOcclusionWhenDynamic = r.allowOcclusionWhenDynamic;
            new_smr.bones = new_bones.ToArray();
            new_smr.rootBone = new_root;
            new_smr.forceMatrixRecalculationPerRender = r.forceMatrixRecalculationPerRender;
            new_smr.hideFlags = r.hideFlags;
            new_smr.lightmapIndex = r.lightmapIndex;
            new_smr.lightmapScaleOffset = r.lightmapScaleOffset;
            new_smr.lightProbeProxyVolumeOverride = r.lightProbeProxyVolumeOverride;
            new_smr.lightProbeUsage = r.lightProbeUsage;
            new_smr.localBounds = r.localBounds;
            new_smr.motionVectorGenerationMode = r.motionVectorGenerationMode;
            // Setting a component's name renames its GameObject, so the copy ends up with the
            // source renderer's name, not the _LOD name it was created with.
            new_smr.name = r.name;
            new_smr.probeAnchor = r.probeAnchor;
            new_smr.quality = r.quality;
            new_smr.rayTracingMode = r.rayTracingMode;
            new_smr.realtimeLightmapIndex = r.realtimeLightmapIndex;
            new_smr.realtimeLightmapScaleOffset = r.realtimeLightmapScaleOffset;
            new_smr.receiveShadows = r.receiveShadows;
            new_smr.reflectionProbeUsage = r.reflectionProbeUsage;
            new_smr.rendererPriority = r.rendererPriority;
            new_smr.renderingLayerMask = r.renderingLayerMask;
            new_smr.shadowCastingMode = r.shadowCastingMode;
            new_smr.sharedMaterials = GetInstancedMaterials(r.sharedMaterials);
            new_smr.sharedMaterial = new_smr.sharedMaterials != null && new_smr.sharedMaterials.Length > 0
                ? new_smr.sharedMaterials[0]
                : GetInstancedMaterial(r.sharedMaterial);
            new_smr.sharedMesh = DeepCopy(r.sharedMesh, lod, c);
            new_smr.skinnedMotionVectors = r.skinnedMotionVectors;
            new_smr.sortingLayerID = r.sortingLayerID;
            new_smr.sortingLayerName = r.sortingLayerName;
            new_smr.sortingOrder = r.sortingOrder;
            new_smr.staticShadowCaster = r.staticShadowCaster;
            new_smr.tag = r.tag;
            new_smr.updateWhenOffscreen = r.updateWhenOffscreen;

            return new_smr;
        }

        /// <summary>
        /// Converts element by element, keeping positions. A null array gives null.
        /// </summary>
        private Material[] GetInstancedMaterials(Material[] sourceMaterials)
        {
            if (sourceMaterials == null)
            {
                return null;
            }

            Material[] converted = new Material[sourceMaterials.Length];
            for (int i = 0; i < sourceMaterials.Length; i++)
            {
                converted[i] = GetInstancedMaterial(sourceMaterials[i]);
            }

            return converted;
        }

        /// <summary>
        /// Materials tagged GpuSkinnedInstancing=True are returned as they are. Others are
        /// converted once, to the Instanced/URPInstancedMesh shader with instancing enabled, and
        /// the result is cached. If the shader is missing, the source is returned uncached, so the
        /// warning repeats for each material.
        /// </summary>
        private Material GetInstancedMaterial(Material source)
        {
            if (source == null)
            {
                return null;
            }

            if (source.GetTag("GpuSkinnedInstancing", false, string.Empty) == "True")
            {
                return source;
            }

            if (instancedMaterialCache.TryGetValue(source, out Material cached))
            {
                return cached;
            }

            Shader instancedShader = Shader.Find("Instanced/URPInstancedMesh");
            if (instancedShader == null)
            {
                Debug.LogWarning("Shader not found: Instanced/URPInstancedMesh. Falling back to source material.");
                return source;
            }

            Material converted = new Material(instancedShader);
            converted.name = source.name + "_GPUInstanced";
            converted.enableInstancing = true;


            // Keyword order sets priority. For _MainTex, a property containing "base" wins over
            // one that only contains "color".
            CopyBestTexture(source, converted, "_MainTex", new[] { "base", "albedo", "diffuse", "main", "color" });
            CopyBestTexture(source, converted, "_NormalMap", new[] { "normal", "bump" });
            CopyBestTexture(source, converted, "_EmissionMap", new[] { "emission", "emissive" });
            CopyBestColor(source, converted, "_BaseColor", new[] { "base", "albedo", "diffuse", "factor", "tint", "color" });
            CopyBestColor(source, converted, "_EmissionColor", new[] { "emission", "emissive" });

            instancedMaterialCache.Add(source, converted);
            return converted;
        }

        /// <summary>
        /// Does nothing if the target lacks the property, no source property matches, or the
        /// matched texture is null. Otherwise it also carries over tiling and offset.
        /// </summary>
        private void CopyBestTexture(Material source, Material target, string targetProperty, params string[] keywords)
        {
            if (!target.HasProperty(targetProperty))
            {
                return;
            }

            string sourceProperty = FindTextureProperty(source, targetProperty, keywords);
            if (string.IsNullOrEmpty(sourceProperty))
            {
                return;
            }

            Texture texture = source.GetTexture(sourceProperty);
            if (texture == null)
            {
                return;
            }

            target.SetTexture(targetProperty, texture);
            target.SetTextureScale(targetProperty, source.GetTextureScale(sourceProperty));
            target.SetTextureOffset(targetProperty, source.GetTextureOffset(sourceProperty));
        }

        /// <summary>
        /// Copies nothing when the target lacks the property or no source color matches.
        /// </summary>
        private void CopyBestColor(Material source, Material target, string targetProperty, params string[] keywords)
        {
            if (!target.HasProperty(targetProperty))
            {
                return;
            }

            string sourceProperty = FindColorProperty(source, targetProperty, keywords);
            if (!string.IsNullOrEmpty(sourceProperty))
            {
                target.SetColor(targetProperty, source.GetColor(sourceProperty));
            }
        }

        /// <summary>
        /// The outer loop runs over keywords, so an earlier keyword beats an earlier list position.
        /// Only properties that exist and hold a texture count. For _MainTex on a material with
        /// both _BaseMap and _MainTex, "base" picks _BaseMap. For _NormalMap on a material with
        /// only _BumpMap, "normal" finds nothing and "bump" picks _BumpMap.
        /// </summary>
        private string FindTextureProperty(Material source, string targetProperty, params string[] keywords)
        {
            string[] knownProperties =
            {
                "_BaseMap", "_MainTex", "_BaseColorMap", "_BaseColorTexture", "baseColorTexture", "_baseColorTexture", "_AlbedoMap", "_AlbedoTexture",
                "_DiffuseMap", "_DiffuseTexture", "_BumpMap", "_NormalMap", "_NormalTexture", "normalTexture", "_normalTexture",
                "_EmissionMap", "_EmissionTexture", "_EmissiveMap", "_EmissiveTexture", "emissiveTexture", "_emissiveTexture"
            };

            for (int k = 0; k < keywords.Length; k++)
            {
                for (int i = 0; i < knownProperties.Length; i++)
                {
                    string property = knownProperties[i];
                    if (!source.HasProperty(property) || source.GetTexture(property) == null)
                    {
                        continue;
                    }

                    if (MatchesProperty(targetProperty, property, keywords[k]))
                    {
                        return property;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike textures, an existing property is enough. On a material with only _Color, the
        /// _BaseColor keywords fail until "color" matches.
        /// </summary>
        private string FindColorProperty(Material source, string targetProperty, params string[] keywords)
        {
            string[] knownProperties =
            {
                "_BaseColor", "_Color", "_TintColor", "_BaseColorFactor", "baseColorFactor", "_baseColorFactor", "_DiffuseColor", "_AlbedoColor",
                "_EmissionColor", "_EmissiveColor", "emissiveFactor", "_emissiveFactor"
            };

            for (int k = 0; k < keywords.Length; k++)
            {
                for (int i = 0; i < knownProperties.Length; i++)
                {
                    string property = knownProperties[i];
                    if (!source.HasProperty(property))
                    {
                        continue;
                    }

                    if (MatchesProperty(targetProperty, property, keywords[k]))
                    {
                        return property;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the per-target exclusions first, then a substring test on the lower-cased name.
        /// _MainTex and _BaseColor reject emission-like names, _MainTex also rejects normal or bump
        /// maps, and both emission targets require "emission" or "emissive".
        /// </summary>
        private bool MatchesProperty(string targetProperty, string property, string keyword)
        {
            string lower = property.ToLowerInvariant();

            if (targetProperty == "_MainTex" && (lower.Contains("normal") || lower.Contains("bump") || lower.Contains("emission") || lower.Contains("emissive")))
            {
                return false;
            }

            if (targetProperty == "_BaseColor" && (lower.Contains("emission") || lower.Contains("emissive")))
            {
                return false;
            }

            if (targetProperty == "_EmissionMap" && !(lower.Contains("emission") || lower.Contains("emissive")))
            {
                return false;
            }

            if (targetProperty == "_EmissionColor" && !(lower.Contains("emission") || lower.Contains("emissive")))
            {
                return false;
            }

            return lower.Contains(keyword);
        }

        /// <summary>
        /// Walks up the parent chain until it reaches a bone whose LOD level is at least lod. A
        /// bone at level L is kept for LODs 0 to L and otherwise replaced by its nearest qualifying
        /// ancestor. For example, a finger at level 1 under a hand at level 2 maps to the hand at
        /// LOD 2. A result of -1 makes Pack2 throw.
        /// </summary>
        private int RemapBoneIndexForLOD(int bone, int lod, AnimationController controller)
        {
            while (bone != -1 && controller.BoneLODLevels[bone] < lod)
            {
                bone = controller.bone_parents[bone];
            }

            return bone;
        }

        /// <summary>
        /// First assigns each renderer a LOD from its name suffix and a slot from its base name.
        /// Then each renderer's weights are remapped to skeleton indices, collapsed for its LOD,
        /// and packed into UV channel 1. Its mesh is copied, and its bind poses are reordered to
        /// skeleton order.
        /// </summary>
        private void ComposeMesh(GPUSkinnedMeshComponent c, List<SkinnedMeshRenderer> skinned_meshes, List<Transform> bones, AnimationController controller)
        {
            var mesh_indices = new Dictionary<SkinnedMeshRenderer, (int lod, int mesh)>();
            var names = new Dictionary<string, int>();
            int mesh_count = 0;
            foreach (var s in skinned_meshes)
            {
                int lod = 0;
                // A name with no LOD suffix counts as LOD 0. The first suffix that matches wins.
                string name = s.name.ToUpper();
                for (int i = 0; i < LODStr.Length; i++)
                {
                    if (name.EndsWith(LODStr[i]))
                    {
                        lod = i;
                        break;
                    }
                }

                // The last four characters are removed only when they are the LOD suffix, so
                // "Body_LOD1" and "Body_LOD2" share the key "Body_". Meshes sharing a key share a
                // slot index across LODs.
                string mesh_name = name.EndsWith(LODStr[lod]) && s.name.Length >= 4 ? s.name.Substring(0, s.name.Length - 4) : s.name;
                if (!names.ContainsKey(mesh_name))
                {
                    names.Add(mesh_name, names.Count);
                }

                mesh_indices.Add(s, (lod, names[mesh_name]));
            }

            mesh_count = names.Count;
            // One list per LOD up to the highest found. Renderers at LOD0 and LOD2 give 3 lists,
            // with LOD1's slots left null.
            int lod_count = mesh_indices.Max(x => x.Value.lod) + 1;

            c.lods = new List<GPUSkinnedMeshComponent.GPUSkinnedMesh>(lod_count);
            for (int i = 0; i < lod_count; i++)
            {
                // Slots are pre-filled with null so renderers can be stored by slot index in any
                // order.
                c.lods.Add(new GPUSkinnedMeshComponent.GPUSkinnedMesh { skins = new List<SkinnedMeshRenderer>(Enumerable.Repeat((SkinnedMeshRenderer)null, mesh_count)) });
            }

            foreach (var r in skinned_meshes)
            {
                // desired_bones has the same order as bones, so indices line up between the source
                // and recreated skeletons.
                CalcBoneMap(r, s_args.desired_bones, out var remap);

                var (lod, mesh_index) = mesh_indices[r];
                List<Vector4> bone_parents = new List<Vector4>();
                List<BoneWeight> new_bone_weights = new List<BoneWeight>(r.sharedMesh.boneWeights.Length);

                var bws = r.sharedMesh.boneWeights;
                for (int v_index = 0; v_index < r.sharedMesh.vertexCount; v_index++)
                {
                    var bw = bws[v_index];
                    // Remapping to skeleton order must come before the LOD collapse, because
                    // BoneLODLevels and bone_parents are indexed by skeleton order.
                    bw.boneIndex0 = remap[bw.boneIndex0];
                    bw.boneIndex1 = remap[bw.boneIndex1];
                    bw.boneIndex2 = remap[bw.boneIndex2];
                    bw.boneIndex3 = remap[bw.boneIndex3];

                    bw.boneIndex0 = RemapBoneIndexForLOD(bw.boneIndex0, lod, controller);
                    bw.boneIndex1 = RemapBoneIndexForLOD(bw.boneIndex1, lod, controller);
                    bw.boneIndex2 = RemapBoneIndexForLOD(bw.boneIndex2, lod, controller);
                    bw.boneIndex3 = RemapBoneIndexForLOD(bw.boneIndex3, lod, controller);
                    new_bone_weights.Add(bw);

                    // Indices 3 and 17 pack to 3017. Weights 0.75 and 0.25 become 749 and 249,
                    // giving 749249. The largest value, 999999, is below 2^24, so the float holds
                    // it exactly.
                    float pb01 = Pack2(bw.boneIndex0, bw.boneIndex1);
                    float pb23 = Pack2(bw.boneIndex2, bw.boneIndex3);
                    float pw01 = Pack2f(bw.weight0, bw.weight1);
                    float pw23 = Pack2f(bw.weight2, bw.weight3);

                    Vector4 p = new Vector4(pb01, pb23, pw01, pw23);
                    bone_parents.Add(p);
                }

                SkinnedMeshRenderer copy = DeepCopy(r, lod, c.gameObject.transform, c, bones, bones[0]);
                // Overwrites any uv2 data copied from the source.
                copy.sharedMesh.SetUVs(1, bone_parents);

                // Sized to the whole skeleton. Bones the renderer does not use keep identity.
                Matrix4x4[] bind_poses = new Matrix4x4[bones.Count];
                for(int i = 0; i < bind_poses.Length; i++)
                {
                    bind_poses[i] = Matrix4x4.identity;
                }

                // Moves each source bind pose to its skeleton index. With remap [2, 1], source
                // pose 0 goes to slot 2, pose 1 to slot 1, and slot 0 stays identity.
                for (int oldIndex = 0; oldIndex < bind_poses.Length; oldIndex++)
                {
                    if (oldIndex < r.bones.Length)
                    {
                        bind_poses[remap[oldIndex]] = r.sharedMesh.bindposes[oldIndex];
                    }
                }

                copy.sharedMesh.bindposes = bind_poses;

                copy.sharedMesh.boneWeights = new_bone_weights.ToArray();
                c.lods[lod].skins[mesh_index] = copy;
            }
        }


        /// <summary>
        /// Packs two bone indices into a single float:
        /// value = b1 * 1000 + b2
        /// 
        /// Both indices must be less than 1000.
        /// </summary>
        private float Pack2(int b1, int b2)
        {
            if (b1 > 999 || b2 > 999 || b1 < 0 || b2 < 0)
            {
                throw new System.Exception("Invalid bone index.");
            }

            // The largest result, 999999, stays below 2^24, so the float represents the sum
            // exactly.
            return (b1 * 1000f) + b2;
        }

        /// <summary>
        /// Packs two [0..1] weights into one float:
        /// each scaled to 0–999 and combined using Pack2().
        /// </summary>
        private float Pack2f(float b1, float b2)
        {
            // Weights outside [0, 1] throw. A weight of 1.0 maps to 999.
            if (b1 < 0 || b2 < 0 || b1 > 1 || b2 > 1)
            {
                throw new System.Exception("Invalid weight.");
            }

            // Scale to integer range
            int a1 = (int) (999 * b1);
            // The cast truncates, so 0.5 gives 499 and 0.75 gives 749.
            int a2 = (int) (999 * b2);

            return Pack2(a1, a2);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Counts the transform and each of its ancestors, so an object at the scene root has depth
        /// 1 and Root/Armature/Hips has depth 3.
        /// </summary>
        internal static int GetHierarchyDepth(Transform t)
        {
            int i = 0;
            while (t != null)
            {
                t = t.parent;
                i += 1;
            }
            return i;
        }

        #endregion
    }
}
