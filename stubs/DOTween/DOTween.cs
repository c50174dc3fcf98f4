// Stand-in for DOTween's static DOTween class: keeps the live tweens, creates them, kills them and steps them each frame.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _driver;

        internal static void Add(Tween tween)
        {
            _tweens.Add(tween);
            if (_driver == null)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                _driver = go.AddComponent<DOTweenComponent>();
            }
        }

        internal static void Detach(Tween tween) => _tweens.Remove(tween);

        internal static void Remove(Tween tween, bool callbacks)
        {
            if (!tween.active) return;
            tween.active = false;
            _tweens.Remove(tween);
            if (tween is Sequence s)
                foreach (var child in s.Children())
                    if (child.active) { child.active = false; if (callbacks) child.onKill?.Invoke(); }
            if (callbacks) tween.onKill?.Invoke();
        }

        /// <summary>Steps every live tween by deltaTime; the frame driver calls it from Update.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            // unscaledDeltaTime is ignored, so every tween steps by deltaTime. DOTween steps
            // tweens that are set to ignore time scale by the unscaled delta.
            foreach (var tween in _tweens.ToArray())
                tween.Step(deltaTime);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Tweener.Create(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Tweener.Create(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Tweener.Create(getter, setter, endValue, duration,
                (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
                (a, b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Tweener.Create(getter, setter, endValue, duration,
                (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t),
                (a, b) => new Vector2(a.x + b.x, a.y + b.y));

        /// <summary>Kills the tweens whose target or id is targetOrId (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (!Equals(tween.target, targetOrId) && !Equals(tween.id, targetOrId)) continue;
                if (complete && !tween.completed) tween.Goto(tween.Duration() + tween.delay, true);
                Remove(tween, true);
                n++;
            }
            return n;
        }

        /// <summary>Completes the tweens whose target or id is targetOrId; returns how many.</summary>
        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (!Equals(tween.target, targetOrId) && !Equals(tween.id, targetOrId) || tween.completed) continue;
                tween.Goto(tween.Duration(), true);
                n++;
            }
            return n;
        }
    }
}
