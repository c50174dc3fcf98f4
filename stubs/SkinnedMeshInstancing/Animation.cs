// Stand-in for the GPU skinned-mesh instancing library's Animation: one clip as indices into its controller's shared tracks.
namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class Animation
    {
        public string name;
        public int[] animations_indices;
        public BoneAnimation[] bone_animations;

        public void InitializeBoneAnimationsArray(AnimationController controller)
        {
            bone_animations = new BoneAnimation[animations_indices.Length];
            for (int i = 0; i < bone_animations.Length; i++)
                bone_animations[i] = controller.bone_animations[animations_indices[i]];
        }
    }
}
