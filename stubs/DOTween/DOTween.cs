// Stand-in for DOTween (DG.Tweening): the DOTween entry points, chain settings and shortcut extensions.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    internal static class TweenValues
    {
        internal static Tweener Float(object target, Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new TweenerCore<float>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, v => v);

        internal static Tweener Vector(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            new TweenerCore<Vector3>(target, getter, setter, endValue, duration,
                (a, b, t) => a + (b - a) * t, v => new Vector3(v, v, v));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        // True: advance by unscaled time. A sequence's setting drives its children.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.Unscaled = isIndependentUpdate;
            return t;
        }

        // From the given value (every axis for a vector) to the end value.
        public static T From<T>(this T t, float fromValue) where T : Tweener
        {
            t.SetFrom(fromValue);
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Kill here takes no complete flag, unlike DOTween's Kill(bool complete = false), so a
        /// tween cannot be snapped to its end value while being killed.
        /// </summary>
        public static void Kill(this Tween t) => t.DoKill();

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);

        private sealed class WaitForTween : CustomYieldInstruction
        {
            private readonly Tween _tween;

            public WaitForTween(Tween tween) => _tween = tween;

            public override bool keepWaiting => _tween.Active && !_tween.Completed;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            TweenValues.Float(target, () => target.color.a, alpha =>
            {
                Color color = target.color;
                color.a = alpha;
                target.color = color;
            }, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            TweenValues.Float(target, () => target.alpha, alpha => target.alpha = alpha, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            TweenValues.Vector(target, () => target.localScale, scale => target.localScale = scale,
                new Vector3(endValue, endValue, endValue), duration);
    }
}
