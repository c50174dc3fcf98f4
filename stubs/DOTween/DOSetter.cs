// Stand-in for DOTween's DOSetter delegate: writes the tweened value.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T value);
}
