// Stand-in for DOTween's Tweener: moves one value from its start (read when it starts) to its end.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;

        internal Tweener(Action startup, Action<float> apply)
        {
            _startup = startup;
            _apply = apply;
        }

        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add = null)
        {
            T start = default, end = endValue;
            Tweener tween = null;
            tween = new Tweener(
                () =>
                {
                    start = getter();
                    // Without an add function SetRelative has no effect here, and the end stays
                    // absolute.
                    if (tween.isRelative && add != null) end = add(start, endValue);
                },
                t => setter(lerp(start, end, t)));
            tween.duration = duration;
            DOTween.Add(tween);
            return tween;
        }

        internal override void Startup() => _startup();
        internal override void Apply(float easedT, float rawT) => _apply(easedT);
    }
}
