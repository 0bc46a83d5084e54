// Stand-in for DOTween (DG.Tweening): tweens, sequences and eases, advanced once a frame by the engine loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only OutQuad and OutBack exist here, unlike DOTween's Ease, which also has Linear and many
    /// more.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutBack
    }

    /// <summary>
    /// Tweens here play forward once with no delay, loops, pause or callbacks such as OnComplete,
    /// all of which DOTween tweens support.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal Sequence Parent;
        internal float StartTime;
        internal float Duration;
        internal float Elapsed;
        internal Ease EaseType = Ease.OutQuad;
        internal bool Unscaled;
        internal bool Active = true;
        internal bool Started;
        internal bool Completed;

        // Its target was destroyed.
        internal bool IsDead => Target is UnityEngine.Object target && target == null;

        internal virtual void Startup()
        {
        }

        // Applies the position (0..1).
        internal abstract void Apply(float position);

        // Moves to a time since this tween's start.
        internal void Goto(float time)
        {
            bool done = time >= Duration;

            if (time < 0f)
            {
                if (!Started)
                    return;
                time = 0f;
            }

            if (!Started)
            {
                Started = true;
                Startup();
            }

            Apply(Duration > 0f && time < Duration ? time / Duration : 1f);
            Completed = done;
        }

        internal void DoKill()
        {
            if (Parent == null)
                Active = false;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.OutBack)
            {
                const float back = 1.70158f;
                t -= 1f;
                return t * t * ((back + 1f) * t + back) + 1f;
            }

            return 1f - MathF.Pow(1f - t, 2);
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom(float value);
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<float, T> _fromScalar;
        private T _start;
        private readonly T _end;
        private bool _fromSet;

        internal TweenerCore(object target, Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<float, T> fromScalar)
        {
            Target = target;
            _getter = getter;
            _setter = setter;
            _end = endValue;
            Duration = duration;
            _lerp = lerp;
            _fromScalar = fromScalar;
            TweenManager.Roots.Add(this);
        }

        // A plain tween starts from the value its target has when it starts.
        internal override void Startup()
        {
            if (!_fromSet && !IsDead)
                _start = _getter();
        }

        internal override void Apply(float position)
        {
            if (!IsDead)
                _setter(_lerp(_start, _end, Evaluate(EaseType, position)));
        }

        // From(v): from v to the end value; the target jumps to the start at once.
        internal override void SetFrom(float value)
        {
            _start = _fromScalar(value);
            _fromSet = true;
            _setter(_start);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private float _lastInsert;

        internal Sequence()
        {
            TweenManager.Roots.Add(this);
        }

        public Sequence Append(Tween t) => Insert(Duration, t);

        public Sequence Join(Tween t) => Insert(_lastInsert, t);

        private Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.Parent != null)
                return this;

            TweenManager.Roots.Remove(t);
            t.Parent = this;
            t.StartTime = atPosition;
            _children.Add(t);
            _lastInsert = atPosition;
            Duration = Mathf.Max(Duration, atPosition + t.Duration);
            return this;
        }

        // Children move to the sequence time (a sequence's ease is linear).
        internal override void Apply(float position)
        {
            float time = position * Duration;

            foreach (Tween child in _children)
            {
                float local = time - child.StartTime;

                if (!child.IsDead && !(child.Completed && local >= child.Duration))
                    child.Goto(local);
            }
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> Roots = new List<Tween>();

        [ModuleInitializer]
        internal static void Subscribe()
        {
            EngineLoop.PostUpdate += Update;
            EngineLoop.Resetting += Reset;
        }

        private static void Update()
        {
            foreach (Tween tween in Roots.ToArray())
            {
                if (!tween.Active || tween.Parent != null)
                    continue;

                if (tween.IsDead)
                {
                    tween.DoKill();
                    continue;
                }

                tween.Elapsed += tween.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                tween.Goto(tween.Elapsed);

                if (tween.Completed)
                    tween.DoKill();
            }

            Roots.RemoveAll(tween => !tween.Active || tween.Parent != null);
        }

        private static void Reset()
        {
            foreach (Tween tween in Roots)
                tween.Active = false;

            Roots.Clear();
        }
    }
}
