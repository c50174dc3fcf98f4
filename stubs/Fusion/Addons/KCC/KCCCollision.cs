// Stand-in for Fusion KCC addon's KCCCollision: the collider a KCC touched.
namespace Fusion.Addons.KCC
{
    public class KCCCollision
    {
        public UnityEngine.Collider Collider;
    }
}
