// Stand-in for XRI's InteractionLayerMask: which interaction layers an interactable uses, as bits.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        public int value;

        public static implicit operator int(InteractionLayerMask mask) => mask.value;
        public static implicit operator InteractionLayerMask(int bits) => new InteractionLayerMask { value = bits };
    }
}
