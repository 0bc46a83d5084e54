// Stand-in for DOTween (DG.Tweening): tweens, sequences and eases, advanced once a frame by the engine loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    // The In/Out/InOut power eases (Quad..Quint) must stay in this order.
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InBack,
        OutBack,
        InOutBack
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;
        public TweenCallback onUpdate;

        internal object Target;
        internal GameObject Link;
        internal bool Linked;
        internal Sequence Parent;
        internal float StartTime;
        internal float Duration;
        internal float Delay;
        internal float Elapsed;
        internal int Loops = 1;
        internal LoopType LoopKind;
        internal Ease EaseType = Ease.OutQuad;
        internal bool Unscaled;
        internal bool AutoKill = true;
        internal bool Playing = true;
        internal bool Active = true;
        internal bool Started;
        internal bool Completed;
        private TaskCompletionSource<bool> _finished;

        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Delay + Duration * Loops;

        // Its target or linked GameObject was destroyed.
        internal bool IsDead =>
            (Target is UnityEngine.Object target && target == null) || (Linked && Link == null);

        internal Task Finished => (_finished ??= NewFinished()).Task;

        private TaskCompletionSource<bool> NewFinished()
        {
            TaskCompletionSource<bool> source = new TaskCompletionSource<bool>();

            if (!Active || Completed)
                source.SetResult(true);

            return source;
        }

        internal abstract void Startup();

        // Applies the position within one loop (0..1).
        internal abstract void Apply(float position);

        // Moves to a time since this tween's start (delay included).
        internal void Goto(float time)
        {
            float local = time - Delay;

            if (local < 0f)
            {
                if (!Started)
                    return;
                local = 0f;
            }

            if (!Started)
            {
                Started = true;
                Startup();
            }

            float position = 1f;

            if (Duration > 0f)
            {
                int loop = (int)(local / Duration);
                position = local / Duration - loop;

                if (Loops >= 0 && loop >= Loops)
                {
                    loop = Loops - 1;
                    position = 1f;
                }

                if (LoopKind == LoopType.Yoyo && loop % 2 == 1)
                    position = 1f - position;
            }

            Apply(position);
            onUpdate?.Invoke();
            bool done = Loops >= 0 && time >= FullDuration;

            if (done && !Completed)
            {
                Completed = true;
                onComplete?.Invoke();
                _finished?.TrySetResult(true);
            }
            else if (!done)
            {
                Completed = false;
            }
        }

        internal void DoKill(bool complete)
        {
            if (!Active || Parent != null)
                return;

            if (complete && !Completed && Loops >= 0)
                Goto(Elapsed = FullDuration);

            Deactivate();
            onKill?.Invoke();
        }

        internal virtual void Deactivate()
        {
            Active = false;
            _finished?.TrySetResult(true);
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float back = 1.70158f;
            int power = ease - Ease.InQuad;

            if (power >= 0 && power < 12)
            {
                int p = 2 + power / 3;

                return (power % 3) switch
                {
                    0 => MathF.Pow(t, p),
                    1 => 1f - MathF.Pow(1f - t, p),
                    _ => t < 0.5f ? 0.5f * MathF.Pow(2f * t, p) : 1f - 0.5f * MathF.Pow(2f - 2f * t, p)
                };
            }

            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine:
                    return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine:
                    return 0.5f * (1f - MathF.Cos(MathF.PI * t));
                case Ease.InExpo:
                    return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f)
                        return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, 10f - 20f * t);
                case Ease.InCirc:
                    return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc:
                    return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t))
                        : 0.5f * (MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack:
                    return t * t * ((back + 1f) * t - back);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((back + 1f) * t + back) + 1f;
                case Ease.InOutBack:
                    const float s = back * 1.525f;
                    t *= 2f;
                    if (t < 1f)
                        return 0.5f * (t * t * ((s + 1f) * t - s));
                    t -= 2f;
                    return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom(bool hasValue, float value);
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<float, T> _fromScalar;
        private T _start;
        private T _end;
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

        // From(): from the end value to the current one. From(v): from v to the end value.
        // Either way the target jumps to the start at once.
        internal override void SetFrom(bool hasValue, float value)
        {
            if (hasValue)
            {
                _start = _fromScalar(value);
            }
            else
            {
                _start = _end;
                _end = _getter();
            }

            _fromSet = true;
            _setter(_start);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private readonly List<(float At, TweenCallback Call)> _callbacks = new List<(float, TweenCallback)>();
        private float _lastInsert;
        private float _previousTime = -1f;

        internal Sequence()
        {
            EaseType = Ease.Linear;
            TweenManager.Roots.Add(this);
        }

        public Sequence Append(Tween t) => Insert(Duration, t);

        public Sequence Join(Tween t) => Insert(_lastInsert, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.Parent != null)
                return this;

            TweenManager.Roots.Remove(t);
            t.Parent = this;
            t.StartTime = atPosition;
            _children.Add(t);
            _lastInsert = atPosition;
            Duration = Mathf.Max(Duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _lastInsert = Duration;
            Duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(Duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            _callbacks.Add((atPosition, callback));
            _lastInsert = atPosition;
            Duration = Mathf.Max(Duration, atPosition);
            return this;
        }

        internal override void Startup()
        {
        }

        // Children move to the sequence time; callbacks fire once when the time passes them.
        internal override void Apply(float position)
        {
            float time = Evaluate(EaseType, position) * Duration;

            if (time < _previousTime)
                _previousTime = -1f;

            foreach (Tween child in _children.ToArray())
            {
                float local = time - child.StartTime;

                if (!child.IsDead && !(child.Completed && local >= child.FullDuration))
                    child.Goto(local);
            }

            foreach ((float at, TweenCallback call) in _callbacks.ToArray())
                if (at > _previousTime && at <= time)
                    call?.Invoke();

            _previousTime = time;
        }

        internal override void Deactivate()
        {
            base.Deactivate();

            foreach (Tween child in _children)
                child.Deactivate();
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
                    tween.DoKill(false);
                    continue;
                }

                if (!tween.Playing)
                    continue;

                tween.Elapsed += tween.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                tween.Goto(tween.Elapsed);

                if (tween.Completed && tween.AutoKill)
                    tween.DoKill(false);
            }

            Roots.RemoveAll(tween => !tween.Active || tween.Parent != null);
        }

        private static void Reset()
        {
            foreach (Tween tween in Roots)
                tween.Deactivate();

            Roots.Clear();
        }
    }
}
