// Stand-in for DOTween (DG.Tweening): the DOTween entry points, chain settings and shortcut extensions.
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenValues.Float(null, () => getter(), value => setter(value), endValue, duration);

        // Kills the root tweens of that target; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;

            foreach (Tween tween in TweenManager.Roots.ToArray())
            {
                if (tween.Active && tween.Parent == null && Equals(tween.Target, targetOrId))
                {
                    tween.DoKill(complete);
                    killed++;
                }
            }

            return killed;
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] roots = TweenManager.Roots.ToArray();

            foreach (Tween tween in roots)
                tween.DoKill(complete);

            return roots.Length;
        }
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

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.Started)
                t.Delay = delay;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (!t.Started && t.Parent == null)
            {
                t.Loops = loops == 0 ? 1 : loops;
                t.LoopKind = loopType;
            }
            return t;
        }

        // The tween is killed when the GameObject is destroyed.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.Link = gameObject;
            t.Linked = gameObject != null;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.AutoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        // From the end value to the target's current value; the target jumps to the start at once.
        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom(false, 0f);
            return t;
        }

        // From the given value (every axis for a vector) to the end value.
        public static T From<T>(this T t, float fromValue) where T : Tweener
        {
            t.SetFrom(true, fromValue);
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);

        public static void Complete(this Tween t)
        {
            if (!t.Active || t.Parent != null || t.Loops < 0)
                return;

            t.Goto(t.Elapsed = t.FullDuration);

            if (t.AutoKill)
                t.DoKill(false);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.Playing = true;
            return t;
        }

        public static bool IsActive(this Tween t) => t.Active;

        public static bool IsPlaying(this Tween t) => t.Active && t.Playing && !t.Completed;

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);

        public static Task AsyncWaitForCompletion(this Tween t) => t.Finished;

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
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            TweenValues.Vector(target, () => target.localScale, scale => target.localScale = scale, endValue, duration);
    }
}
