// Stand-in for DOTween's TweenExtensions: play, pause, restart, complete and kill one tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.completed;

        /// <summary>
        /// This stub ignores includeDelay and changeDelayTo, and Step has already used up the
        /// delay, so the delay never plays again, unlike DOTween, which replays it by default.
        /// </summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t == null || !t.active) return;
            t.completed = false;
            t.playing = true;
            t.Goto(0f, false);
        }

        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.completed) return;
            t.delay = 0f;
            t.Goto(t.Duration(), true);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            DOTween.Remove(t, true);
        }
    }
}
