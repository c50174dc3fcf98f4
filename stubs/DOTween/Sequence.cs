// Stand-in for DOTween's Sequence: tweens and callbacks placed on one timeline and played together.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> _items = new List<(float, Tween)>();
        private readonly List<(float at, TweenCallback callback, bool fired)> _callbacks = new List<(float, TweenCallback, bool)>();
        private float _lastStart;

        internal Sequence() { ease = Ease.Linear; }

        internal void Place(float at, Tween tween)
        {
            if (tween == null) return;
            DOTween.Detach(tween);
            tween.sequence = this;
            _items.Add((at, tween));
            _lastStart = at;
            duration = Math.Max(duration, at + tween.delay + tween.Duration());
        }

        internal void PlaceCallback(float at, TweenCallback callback) => _callbacks.Add((at, callback, false));
        internal float End => duration;
        internal float LastStart => _lastStart;
        internal void Extend(float to) => duration = Math.Max(duration, to);

        internal override void Apply(float easedT, float rawT)
        {
            float time = easedT * duration;
            foreach (var (at, tween) in _items)
            {
                float local = time - at - tween.delay;
                if (local < 0f && !tween.started) continue;
                if (tween.completed && local >= tween.Duration()) continue;
                tween.Goto(Math.Max(0f, local), true);
            }
            for (int i = 0; i < _callbacks.Count; i++)
            {
                var c = _callbacks[i];
                if (!c.fired && time >= c.at)
                {
                    // A callback stays marked as fired, so this stub never calls it again when the
                    // sequence restarts or loops, unlike DOTween, which calls it on each pass.
                    _callbacks[i] = (c.at, c.callback, true);
                    c.callback?.Invoke();
                }
            }
        }

        internal IEnumerable<Tween> Children()
        {
            foreach (var item in _items) yield return item.tween;
        }
    }
}
