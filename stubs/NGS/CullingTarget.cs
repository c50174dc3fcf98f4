// Stand-in for NGS Advanced Culling's static CullingTarget: a component with the bounds it culls by.
using UnityEngine;

namespace NGS.AdvancedCullingSystem.Static
{
    public class CullingTarget : MonoBehaviour
    {
        public Bounds Bounds { get; set; }
    }
}
