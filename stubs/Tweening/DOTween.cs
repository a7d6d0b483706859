// Stand-in for the tween library (DG.Tweening / DOTween): the calls the project makes. Tweens move
// transform values over the engine stand-in's simulated clock; Engine.RunFrame steps them once a
// frame. Written from the project's callers; the library itself is not available here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    /// <summary>
    /// Only eight of the library's eases; any other name will not compile against this stub.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal Transform target;
        internal float duration, elapsed, lastEased;
        internal Ease ease = Ease.OutQuad;   // the library's default ease
        internal TweenCallback onComplete;
        internal bool started, killed;
        internal abstract void Begin();
        internal abstract void Apply(float eased);
    }

    public abstract class Tweener : Tween { }

    sealed class FloatTweener : Tweener
    {
        readonly Func<float> get; readonly Action<float> set; readonly float end; readonly bool snap;
        float start;
        public FloatTweener(Transform t, Func<float> get, Action<float> set, float end, float duration, bool snap = false)
        { target = t; this.get = get; this.set = set; this.end = end; this.duration = duration; this.snap = snap; }
        internal override void Begin() => start = get();
        internal override void Apply(float e)
        {
            float v = start + (end - start) * e;
            set(snap ? (float)Math.Round(v) : v);
        }
    }

    /// <summary>Adds the rotation in increments (world space), so several such tweens blend.</summary>
    sealed class BlendableRotateTweener : Tweener
    {
        readonly Vector3 delta;
        public BlendableRotateTweener(Transform t, Vector3 delta, float duration) { target = t; this.delta = delta; this.duration = duration; }
        internal override void Begin() { }
        internal override void Apply(float e)
        {
            var step = Quaternion.Euler(delta * e) * Quaternion.Inverse(Quaternion.Euler(delta * lastEased));
            target.rotation = step * target.rotation;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;

        /// <summary>
        /// Does nothing and returns nothing, where the library sets up its tween manager and
        /// returns an object for chained settings.
        /// </summary>
        public static void Init() { }
        public static int KillAll()
        {
            int n = tweens.Count;
            foreach (var t in tweens) t.killed = true;
            tweens.Clear();
            return n;
        }

        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }
        internal static void Clear() => KillAll();

        /// <summary>Advances every tween by dt (called once a frame by Engine.RunFrame).</summary>
        internal static void Step(float dt)
        {
            foreach (var t in tweens.ToList())
            {
                if (t.killed) continue;
                if (t.target == null) { t.killed = true; tweens.Remove(t); continue; } // target destroyed
                if (!t.started) { t.started = true; t.lastEased = 0; t.Begin(); }
                t.elapsed += dt;
                float p = t.duration <= 0 ? 1f : Math.Min(1f, t.elapsed / t.duration);
                float e = p >= 1f ? 1f : Evaluate(t.ease, p);
                t.Apply(e);
                t.lastEased = e;
                if (p < 1f) continue;
                t.killed = true;
                tweens.Remove(t);
                try { t.onComplete?.Invoke(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InSine: return 1f - (float)Math.Cos(p * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(p * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * p) - 1f);
                case Ease.InQuad: return p * p;
                case Ease.InOutQuad: return p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
                default: return 1 - (1 - p) * (1 - p); // OutQuad (also Unset)
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            DOTween.Add(new FloatTweener(target, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration));

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration) =>
            DOTween.Add(new FloatTweener(target, () => target.localScale.z, v => { var s = target.localScale; s.z = v; target.localScale = s; }, endValue, duration));

        /// <summary>Moves the world y.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(new FloatTweener(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration, snapping));

        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration) =>
            DOTween.Add(new BlendableRotateTweener(target, byValue, duration));
    }
}
