// Stand-in for DOTween (DG.Tweening): tweens, sequences, easing and the global tween list, advanced by the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // OutQuad is DOTween's default ease for tweeners; the rest are the ones the game names.
    public enum Ease { Linear, InSine, InOutSine, OutQuad, InOutQuad, InBack, OutBack }
    // Restart is the default loop type.
    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// Only ErrorsOnly exists in this stub, whereas DOTween's LogBehaviour also has Default and
    /// Verbose.
    /// </summary>
    public enum LogBehaviour { ErrorsOnly }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object id;
        internal UnityEngine.Object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, ignoreTimeScale, started, completed, isSequenced;
        internal bool active = true, playing = true;
        internal float position;
        internal TweenCallback onUpdate, onComplete, onStep;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal virtual bool TargetGone() { return (object)target != null && target == null; }
        internal virtual void Startup() { }
        internal abstract void Render(int loop, float u);

        // Moves the tween to time pos (all loops), applying the value and raising callbacks.
        internal void Goto(float pos)
        {
            if (!active || completed) return;
            if (!started) { started = true; Startup(); }
            float full = FullDuration;
            bool done = pos >= full || duration <= 0f;
            if (done) pos = full < float.PositiveInfinity ? full : duration;
            position = pos;
            int k; float u;
            if (done) { k = Math.Max(0, loops - 1); u = 1f; }
            else { k = (int)(pos / duration); u = (pos - k * duration) / duration; }
            Render(k, u);
            onUpdate?.Invoke();
            if (done)
            {
                completed = true;
                if (!isSequenced) active = false;
                // onStep fires only once here, at the tween's final end, whereas DOTween's
                // OnStepComplete callback fires at the end of every loop.
                onStep?.Invoke();
                onComplete?.Invoke();
            }
        }

        internal virtual void Deactivate() { active = false; }
    }

    public class Tweener : Tween
    {
        Func<bool, Action<float>> factory;
        Action<float> apply;

        // factory captures the start value when the tween starts and returns the setter for an eased position.
        internal Tweener(UnityEngine.Object target, float duration, Func<bool, Action<float>> factory)
        {
            this.target = target;
            this.duration = duration;
            this.factory = factory;
        }

        internal override void Startup() { apply = factory(relative); }

        internal override void Render(int loop, float u)
        {
            float e;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) e = Easing.Evaluate(ease, 1f - u);
            else e = Easing.Evaluate(ease, u);
            if (loopType == LoopType.Incremental) e += loop;
            apply(e);
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        readonly List<float> starts = new List<float>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null) return this;
            DOTween.Manager.Remove(t);
            t.isSequenced = true;
            children.Add(t);
            starts.Add(duration);
            duration += t.loops < 0 ? 0f : t.FullDuration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override bool TargetGone()
        {
            for (int i = 0; i < children.Count; i++)
                if (!children[i].completed && children[i].TargetGone()) return true;
            return false;
        }

        internal override void Render(int loop, float u)
        {
            // The Sequence's own ease is never applied here, so SetEase on a Sequence changes
            // nothing in this stub, unlike DOTween, which eases a Sequence's timeline too.
            float local = (loopType == LoopType.Yoyo && (loop & 1) == 1 ? 1f - u : u) * duration;
            for (int i = 0; i < children.Count; i++)
            {
                Tween c = children[i];
                // A child that has completed is skipped for good, so a looping Sequence plays its
                // children only in its first loop in this stub, whereas DOTween replays them on
                // every loop.
                if (c.completed || local < starts[i]) continue;
                // At the sequence's end every child reaches its own end (and its OnComplete), though
                // the float sum of the durations may leave local - start a hair short of it.
                c.Goto(local >= duration ? c.FullDuration : local - starts[i]);
            }
        }

        internal override void Deactivate()
        {
            active = false;
            foreach (Tween c in children) c.active = false;
        }
    }

    public static class DOTween
    {
        internal static TweenManager Manager { get { return TweenManager.Instance; } }

        /// <summary>
        /// All three arguments are ignored and nothing is returned in this stub, whereas
        /// DOTween.Init applies them as its recycling, safe-mode and log settings and returns an
        /// IDOTweenInit.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
        {
            TweenManager.Instance.Ensure();
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Manager.Add(s);
            return s;
        }

        // Kills every live tween whose id or target is targetOrId.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in Manager.Live())
            {
                if (!t.active || !(Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        /// <summary>
        /// destroy is ignored in this stub, whereas in DOTween passing true also destroys DOTween's
        /// own GameObject.
        /// </summary>
        public static void Clear(bool destroy)
        {
            Manager.Clear();
        }

        public static List<Tween> TweensById(object id, bool playingOnly = false)
        {
            List<Tween> list = null;
            foreach (Tween t in Manager.Live())
            {
                if (!t.active || !Equals(t.id, id) || (playingOnly && !t.playing)) continue;
                if (list == null) list = new List<Tween>();
                list.Add(t);
            }
            return list;
        }

        internal static void SetPlaying(object target, bool playing)
        {
            foreach (Tween t in Manager.Live())
                if (t.active && ReferenceEquals(t.target, target)) t.playing = playing;
        }
    }

    public static class DOVirtual
    {
        // ignoreTimeScale true runs on unscaled time, as in DOTween.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence();
            s.AppendInterval(delay);
            s.onStep = callback;
            s.ignoreTimeScale = ignoreTimeScale;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { if (t != null) t.relative = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null) return t;
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // complete true jumps to the end (raising OnComplete) before killing. Tweens inside a sequence are left alone.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (complete && t.loops >= 0) t.Goto(t.FullDuration);
            t.Deactivate();
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active || t.duration <= 0f) return 0f;
            if (includeLoops && t.loops > 0) return t.position / t.FullDuration;
            return t.completed ? 1f : (t.position % t.duration) / t.duration;
        }
    }

    static class Easing
    {
        const float C1 = 1.70158f, C3 = C1 + 1f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: { float s = t - 1f; return 1f + C3 * s * s * s + C1 * s * s; }
                default: return t;
            }
        }
    }
}

namespace DG.Tweening.Core
{
    // The list of live top-level tweens, stepped once per frame from UnityEngine.Player.onUpdate.
    internal class TweenManager
    {
        internal static readonly TweenManager Instance = new TweenManager();
        readonly List<Tween> tweens = new List<Tween>();
        bool hooked;

        internal void Ensure()
        {
            if (hooked) return;
            hooked = true;
            UnityEngine.Player.onUpdate += Update;
        }

        internal void Add(Tween t) { Ensure(); tweens.Add(t); }
        internal void Remove(Tween t) { tweens.Remove(t); }
        internal Tween[] Live() { return tweens.ToArray(); }

        internal void Clear()
        {
            foreach (Tween t in tweens) t.Deactivate();
            tweens.Clear();
        }

        void Update()
        {
            float dt = UnityEngine.Time.deltaTime, udt = UnityEngine.Time.unscaledDeltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || !t.playing) continue;
                try
                {
                    if (t.TargetGone()) { t.Deactivate(); continue; }
                    t.Goto(t.position + (t.ignoreTimeScale ? udt : dt) * t.timeScale);
                }
                catch (Exception e)
                {
                    t.Deactivate();
                    UnityEngine.Debug.LogException(e);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }
}
