// Stand-in for Fusion HandsSync addon's HandSynchronizationBoneId: the synced hand bones.
namespace Fusion.Addons.HandsSync
{
    public enum HandSynchronizationBoneId
    {
        Invalid = -1,
        Hand_WristRoot,
        Hand_Palm,
        Hand_Thumb0,
        Hand_Thumb1,
        Hand_Thumb2,
        Hand_ThumbTip,
        Hand_Index0,
        Hand_Index1,
        Hand_Index2,
        Hand_Index3,
        Hand_IndexTip,
        Hand_Middle0,
        Hand_Middle1,
        Hand_Middle2,
        Hand_Middle3,
        Hand_MiddleTip,
        Hand_Ring0,
        Hand_Ring1,
        Hand_Ring2,
        Hand_Ring3,
        Hand_RingTip,
        Hand_Pinky0,
        Hand_Pinky1,
        Hand_Pinky2,
        Hand_Pinky3,
        Hand_PinkyTip,
    }
}
