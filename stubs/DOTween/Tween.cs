// Stand-in for DOTween's Tween: time, ease, loops and callbacks; DOTween's frame driver advances it and it completes at its end.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object target;
        public object id;
        public TweenCallback onComplete;
        public TweenCallback onKill;
        public TweenCallback onUpdate;
        public TweenCallback onStart;

        internal float duration;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool isRelative;
        internal bool autoKill = true;
        internal bool playing = true;
        internal bool active = true;
        internal bool started;
        internal bool completed;
        internal Sequence sequence;
        internal float elapsed;

        /// <summary>
        /// With infinite loops (-1), this stub returns one cycle, unlike DOTween, which returns
        /// infinity.
        /// </summary>
        public float Duration(bool includeLoops = true) => includeLoops && loops > 1 ? duration * loops : duration;

        /// <summary>Advances by dt (delay first), applies the eased value and completes at the end.</summary>
        internal void Step(float dt)
        {
            if (!active || !playing || completed) return;
            if (delay > 0f)
            {
                float used = Math.Min(delay, dt);
                delay -= used;
                dt -= used;
                if (delay > 0f) return;
            }
            Goto(elapsed + dt, true);
        }

        /// <summary>Moves to the time position and applies it; past the last loop it completes.</summary>
        internal void Goto(float position, bool callbacks)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (callbacks) onStart?.Invoke();
            }
            elapsed = Math.Max(0f, position);
            bool finished = loops >= 0 && elapsed >= duration * Math.Max(1, loops);
            float local;
            int loop;
            if (duration <= 0f) { local = 1f; loop = 0; }
            else if (finished) { local = 1f; loop = Math.Max(1, loops) - 1; }
            else
            {
                loop = (int)(elapsed / duration);
                local = (elapsed - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1f - local;
            Apply(Easing.Evaluate(ease, local), local);
            if (callbacks) onUpdate?.Invoke();
            if (finished || duration <= 0f && loops >= 0)
            {
                completed = true;
                if (callbacks) onComplete?.Invoke();
                if (autoKill && sequence == null) DOTween.Remove(this, callbacks);
            }
        }

        internal virtual void Startup() { }
        internal abstract void Apply(float easedT, float rawT);
    }
}
