// Stand-in for DOTween (Demigiant), written for this build: the members the game calls, driven by
// the engine stand-in's clock (UnityEngine.Host.Ticked, scaled Time.deltaTime).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutQuad, InQuart, OutQuart, InOutQuart, InQuint, InBack, OutBack, OutBounce }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum PathType { Linear }
    public enum PathMode { Full3D }
    public enum RotateMode { Fast, LocalAxisAdd }

    /// <summary>Holds the live tweens and advances them once per engine frame.</summary>
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        public static Core.TweenerCore<float, float, Plugins.Options.FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return ShortcutExtensions.Lerp(new Core.TweenerCore<float, float, Plugins.Options.FloatOptions>(), null, duration,
                () => getter(), v => setter(v), endValue, ShortcutExtensions.LerpFloat);
        }

        /// <summary>Kills the tweens registered with this target; with complete, they first jump to their end.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in Live(target)) { t.Kill(complete); n++; }
            return n;
        }

        internal static int SetPlaying(object target, bool playing)
        {
            int n = 0;
            foreach (Tween t in Live(target)) if (t.playing != playing) { t.playing = playing; n++; }
            return n;
        }

        static List<Tween> Live(object target)
        {
            List<Tween> found = new List<Tween>();
            if (target == null) return found;
            foreach (Tween t in tweens) if (!t.killed && ReferenceEquals(t.target, target)) found.Add(t);
            return found;
        }

        internal static void Add(Tween t)
        {
            // Re-subscribing each time keeps exactly one subscription even if the host drops its handlers.
            Host.Ticked -= Tick; Host.Ticked += Tick;
            Host.Resetting -= Clear; Host.Resetting += Clear;
            tweens.Add(t);
        }

        static void Clear() { foreach (Tween t in tweens) t.killed = true; tweens.Clear(); }

        static void Tick()
        {
            float dt = Time.deltaTime;
            // A tween made during this frame (in Update, or in a callback here) starts on the next frame's tick.
            foreach (Tween t in tweens.ToArray()) if (!t.killed && t.playing && t.frame != Time.frameCount) t.Advance(dt);
            tweens.RemoveAll(t => t.killed);
        }
    }
}
