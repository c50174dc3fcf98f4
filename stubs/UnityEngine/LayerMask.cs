// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with the 32 layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own layers from the names its code asks for.
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "Player", "LocalPlayer", "HiddenMesh", "PlayerHand", "PlayerHeadCollision", "PlayerNameTag", "Grabble", "Teleport",
            "VisibleLoadingObjects"
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName)
        {
            for (var i = 0; i < s_Names.Length; i++) if (s_Names[i] == layerName && layerName != "") return i;
            return -1;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
