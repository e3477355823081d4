// Stand-in for DOTween (Demigiant), written for this build: the tween types and their clock.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>A running animation. Each shortcut supplies how to read its start, write its value and turn into a FROM tween.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int frame;                // the frame it was made in: it starts advancing on a later frame's tick
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal TweenCallback onUpdate, onComplete;
        internal bool playing = true, started, killed;
        internal Action startup;           // reads the start value once the delay has passed
        internal Action<float, int> apply; // writes the value at eased position e, k incremental loops on
        internal Action from;              // sends the target to the given value and tweens back

        internal void Init(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            frame = Time.frameCount;
            DOTween.Add(this);
        }

        internal void Advance(float dt)
        {
            if (TargetGone()) { killed = true; return; }
            elapsed += dt;
            if (elapsed < delay) return;
            if (!Start()) return;
            float pos = elapsed - delay;
            bool done = duration <= 0 || (loops >= 0 && pos >= duration * loops);
            Goto(pos, done);
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete && loops >= 0 && !TargetGone() && Start()) Goto(0, true);
            killed = true;
        }

        bool TargetGone()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        bool Start()
        {
            if (started) return true;
            started = true;
            return startup == null || Safe(startup);
        }

        void Goto(float pos, bool done)
        {
            int k = done ? Math.Max(loops, 1) - 1 : (int)(pos / duration);
            float t = done ? 1f : (pos - k * duration) / duration;
            if (loopType == LoopType.Yoyo && k % 2 == 1) t = 1f - t;
            float e = curve != null ? curve.Evaluate(t) : Evaluate(ease, t);
            if (!Safe(() => apply(e, loopType == LoopType.Incremental ? k : 0))) return;
            Call(onUpdate);
            if (!done) return;
            killed = true;
            Call(onComplete);
        }

        // Like DOTween's safe mode, an error in a setter kills only its tween and one in a callback
        // skips only that call; either is kept in Host.Errors, where the engine keeps script errors.
        bool Safe(Action a)
        {
            try { a(); return true; }
            catch (Exception ex) { killed = true; Host.Errors.Add(ex); return false; }
        }

        static void Call(TweenCallback cb)
        {
            try { if (cb != null) cb(); }
            catch (Exception ex) { Host.Errors.Add(ex); }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: t -= 1f; return 1f - t * t * t * t;
                case Ease.InOutQuart: if (t < 0.5f) return 8f * t * t * t * t; t -= 1f; return 1f - 8f * t * t * t * t;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    public class Tweener : Tween { }

    public sealed class Sequence : Tween { }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct { }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct ColorOptions { }
    public struct VectorOptions { }
    public struct QuaternionOptions { }
    public struct PathOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>The waypoints of a DOPath tween, walked at constant speed along straight segments.</summary>
    public class Path
    {
        readonly Vector3[] points;
        readonly float[] lengths; // distance from the first point to each point

        internal Path(Vector3[] points)
        {
            this.points = points;
            lengths = new float[points.Length];
            for (int i = 1; i < points.Length; i++) lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
        }

        internal Vector3 At(float t)
        {
            int last = points.Length - 1;
            float total = lengths[last];
            if (last == 0 || total <= 0f) return points[last];
            float d = Math.Max(0f, Math.Min(1f, t)) * total;
            int i = 1;
            while (i < last && lengths[i] < d) i++;
            float seg = lengths[i] - lengths[i - 1];
            float u = seg > 0f ? (d - lengths[i - 1]) / seg : 1f;
            Vector3 a = points[i - 1], b = points[i];
            return a + (b - a) * u;
        }
    }
}
