// Stand-in for DOTween's shortcut extensions (Transform, RectTransform, CanvasGroup, Graphic, Material): each makes a Tweener with the object as target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Target(Tweener t, object target) { t.target = target; return t; }

        private static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return from + d;
        }

        private static Vector3 ShortestEuler(Vector3 from, Vector3 to)
            => new Vector3(Shortest(from.x, to.x), Shortest(from.y, to.y), Shortest(from.z, to.z));

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Target(DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration), target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Target(DOTween.To(() => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration), target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => Target(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);

        public static Tweener DOColor(this Material target, Color endValue, float duration)
            => Target(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);

        /// <summary>
        /// This shortcut and the others below ignore the snapping argument in this stub, unlike
        /// DOTween, which rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration), target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration), target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration), target);

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.anchoredPosition3D, x => target.anchoredPosition3D = x, endValue, duration), target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Target(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), target);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Target(DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration), target);

        /// <summary>
        /// Unless the tween is relative, any mode other than Fast goes straight to endValue's Euler
        /// angles here, so WorldAxisAdd and LocalAxisAdd do not add the rotation around an axis as
        /// they do in DOTween.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default, end = endValue;
            Tweener t = null;
            t = DOTween.To(() =>
            {
                start = target.eulerAngles;
                end = t.isRelative ? new Vector3(start.x + endValue.x, start.y + endValue.y, start.z + endValue.z)
                    : mode == RotateMode.Fast ? ShortestEuler(start, endValue) : endValue;
                return 0f;
            }, x => target.rotation = Quaternion.Euler(new Vector3(start.x + (end.x - start.x) * x, start.y + (end.y - start.y) * x, start.z + (end.z - start.z) * x)), 1f, duration);
            return Target(t, target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default, end = endValue;
            Tweener t = null;
            t = DOTween.To(() =>
            {
                start = target.localEulerAngles;
                end = t.isRelative ? new Vector3(start.x + endValue.x, start.y + endValue.y, start.z + endValue.z)
                    : mode == RotateMode.Fast ? ShortestEuler(start, endValue) : endValue;
                return 0f;
            }, x => target.localRotation = Quaternion.Euler(new Vector3(start.x + (end.x - start.x) * x, start.y + (end.y - start.y) * x, start.z + (end.z - start.z) * x)), 1f, duration);
            return Target(t, target);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => target.DORotate(endValue.eulerAngles, duration);

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => target.DOLocalRotate(endValue.eulerAngles, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
        /// <summary>
        /// This stub never passes withCallbacks on, unlike DOTween, which uses it.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target);
    }
}
