// Stand-in for Fusion KCC addon's KCCProcessor: a component the KCC runs during its move.
namespace Fusion.Addons.KCC
{
    public abstract class KCCProcessor : UnityEngine.MonoBehaviour
    {
    }
}
