// Stand-in for TextMesh Pro's TMP_FontAsset: a font reference.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}
