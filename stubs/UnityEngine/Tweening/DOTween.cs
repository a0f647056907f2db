// Stand-in for the tweening library (DG.Tweening): tweens with the named eases, delay, loops
// (Restart, Yoyo, -1 forever), unscaled update, OnComplete and Kill. As in the library, the first
// tween creates a hidden "[DOTween]" object kept across scene loads whose Update advances every tween;
// a tween whose target was destroyed is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InExpo, OutExpo, InOutSine, OutQuad }

    public enum LoopType { Restart, Yoyo }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsedDelay, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, started, active = true;
        internal TweenCallback onComplete;

        protected abstract void Startup();
        protected abstract void Apply(float t);

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Finish();
            active = false;
        }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        // Advances by dt seconds; a finished tween calls OnComplete and stops being active.
        internal void Step(float dt)
        {
            if (!active) return;
            if (TargetGone) { active = false; return; }
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
            }
            if (!started) { started = true; Startup(); }
            position += dt;
            while (position >= duration)
            {
                if ((loops >= 0 && completedLoops + 1 >= loops) || duration <= 0) { Finish(); return; }
                position -= duration;
                completedLoops++;
            }
            ApplyAt(position, completedLoops);
        }

        void Finish()
        {
            if (!started) { started = true; Startup(); }
            int last = loops > 0 ? loops - 1 : completedLoops;
            ApplyAt(duration, last);
            active = false;
            onComplete?.Invoke();
        }

        void ApplyAt(float pos, int loop)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = duration - pos;
            Apply(Evaluate(ease, pos, duration));
        }

        internal static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0) return 1;
            float t = time / duration;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InExpo: return time == 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return time == duration ? 1 : 1 - MathF.Pow(2, -10 * t);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1);
                default: return -t * (t - 2);
            }
        }
    }

    // A tween of one value: Startup reads the start value when the tween begins (after its delay),
    // Apply writes the value for an eased fraction.
    public sealed class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
            DOTween.Add(this);
        }

        protected override void Startup() => startup();
        protected override void Apply(float t) => apply(t);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        // true: advance with unscaled time, so the tween runs while Time.timeScale is 0.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        // Kills every tween on the target; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && Equals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        internal static void Update()
        {
            int count = tweens.Count;
            for (int i = 0; i < count; i++)
            {
                var t = tweens[i];
                try { t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { t.active = false; Debug.LogException(e); }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update();
    }
}
