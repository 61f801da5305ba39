// Stand-in for DOTween (DG.Tweening): linear tweens that the engine stand-in advances each frame by Time.deltaTime;
// a tween whose target is destroyed is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Action onComplete;
        internal bool killed, complete;
        internal UnityEngine.Object target;

        protected Tween() => DOTween.tweens.Add(this);

        internal abstract float Duration { get; }
        protected abstract void Apply(float time);

        public bool IsPlaying() => !killed && !complete;

        /// <summary>Puts the target back to where the tween started.</summary>
        public void Rewind() { elapsed = 0; Apply(0); }

        public void Kill()
        {
            killed = true;
            DOTween.tweens.Remove(this);
        }

        internal void Advance(float dt)
        {
            if (!IsPlaying()) return;
            if (!(target is null) && target == null) { Kill(); return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            elapsed += dt;
            var d = Duration;
            complete = loops >= 0 && elapsed >= d * loops;
            var cycle = d <= 0 || complete ? loops - 1 : (int)(elapsed / d);
            var t = d <= 0 || complete ? d : elapsed - cycle * d;
            Apply(loopType == LoopType.Yoyo && cycle % 2 == 1 ? d - t : t);
            if (!complete) return;
            DOTween.tweens.Remove(this);
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        readonly DOGetter<float> getter;
        readonly DOSetter<float> setter;
        readonly float end, duration;
        float? start;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
        }

        internal override float Duration => duration;

        protected override void Apply(float time)
        {
            start ??= getter();
            // Always linear, where DOTween's own default ease is OutQuad, so only the start and
            // end values match it.
            setter(duration <= 0 ? end : start.Value + (end - start.Value) * time / duration);
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> joined = new List<Tween>();

        internal override float Duration => joined.Select(t => t.Duration).DefaultIfEmpty(0).Max();

        /// <summary>Runs the tween alongside the others of the sequence.</summary>
        public Sequence Join(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            joined.Add(tween);
            return this;
        }

        protected override void Apply(float time) => joined.ForEach(t => t.Advance(time - t.elapsed));

        public Sequence Play() => this;
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new Tweener(getter, setter, endValue, duration);

        public static Sequence Sequence() => new Sequence();

        internal static void Frame(float deltaTime)
        {
            foreach (var t in tweens.ToList()) t.Advance(deltaTime);
        }
    }

    public static class TweenExtensions
    {
        public static T SetDelay<T>(this T tween, float delay) where T : Tween { tween.delay = delay; return tween; }
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween { tween.loops = loops; tween.loopType = loopType; return tween; }
        public static T OnComplete<T>(this T tween, Action action) where T : Tween { tween.onComplete = action; return tween; }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(() => target.alpha, v => target.alpha = v, endValue, duration) { target = target };

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            new Tweener(() => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration) { target = target };

        /// <summary>
        /// Starts every axis from localScale.x, where DOTween tweens each axis from its own current
        /// value, so a non-uniform scale jumps on the first frame.
        /// </summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            new Tweener(() => target.localScale.x, v => target.localScale = new Vector3(v, v, v), endValue, duration) { target = target };
    }
}
