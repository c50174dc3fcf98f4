// Stand-in for RenderHeads AVPro Video's ApplyToMesh: which renderer and texture property the video is shown on.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class ApplyToMesh : MonoBehaviour
    {
        public Renderer MeshRenderer { get; set; }
        public string TexturePropertyName { get; set; } = "_MainTex";
    }
}
