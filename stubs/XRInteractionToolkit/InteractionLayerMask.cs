// Stand-in for XRI's InteractionLayerMask: which interaction layers an interactable uses, as bits.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        // XRI's built-in layer, then the interaction layers the project's code asks for.
        private static readonly string[] s_Names = { "Default", "Teleport" };

        public int value;

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames) { var l = System.Array.IndexOf(s_Names, n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }

        public static implicit operator int(InteractionLayerMask mask) => mask.value;
        public static implicit operator InteractionLayerMask(int bits) => new InteractionLayerMask { value = bits };
    }
}
