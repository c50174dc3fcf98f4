// Stand-in for Fusion KCC addon's ISetGravity stage: processors that set the gravity of a move.
namespace Fusion.Addons.KCC
{
    public interface ISetGravity
    {
        void Execute(ISetGravity stage, KCC kcc, KCCData data);
    }
}
