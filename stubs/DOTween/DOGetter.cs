// Stand-in for DOTween's DOGetter delegate: reads the tweened value.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
