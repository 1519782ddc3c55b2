// Stand-in for DOTween (DG.Tweening): a small working tween engine with only the members the game calls.
// Tweens are linear, start by themselves and are moved each frame by one hidden driver object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options
{
    // Basics.cs imports this namespace and uses none of its option types.
    internal static class Placeholder { }
}

namespace DG.Tweening
{
    public enum LoopType { Yoyo }
    public enum LogBehaviour { ErrorsOnly }

    public static class DOTween
    {
        static DOTweenDriver driver;

        internal static List<Tween> tweens
        {
            get
            {
                if (driver == null)
                {
                    var obj = new GameObject("[DOTween]");
                    driver = obj.AddComponent<DOTweenDriver>();
                    UnityEngine.Object.DontDestroyOnLoad(obj);
                }
                return driver.tweens;
            }
        }

        /// <summary>
        /// The arguments are ignored in this stub; the call only creates the driver object.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) => _ = tweens;

        public static Tween To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            new Tween(null, getter, setter, endValue, duration);

        public static Sequence Sequence() => new Sequence();
    }

    /// <summary>The hidden object that moves every running tween once a frame.</summary>
    internal class DOTweenDriver : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tweens.Contains(tween)) continue;
                tween.elapsed += tween.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!tween.Goto(tween.elapsed)) continue;
                tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }

    public class Tween
    {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        internal readonly object target;
        internal Vector3 start, end, punch;
        internal float duration, delay, elapsed, vibrato;
        internal int loops = 1;
        internal bool relative, unscaled, started;
        internal Action onComplete;

        internal Tween(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            this.target = target;
            this.get = get;
            this.set = set;
            this.end = end;
            this.duration = duration;
            DOTween.tweens.Add(this);
        }

        public Tween SetRelative() { relative = true; return this; }
        /// <summary>
        /// The loop type is ignored in this stub. Goto plays every second loop backwards, as
        /// LoopType.Yoyo does in DOTween, and no other loop type exists here.
        /// </summary>
        public Tween SetLoops(int loops, LoopType loopType) { this.loops = loops; return this; }
        public Tween SetUpdate(bool isIndependentUpdate) { unscaled = isIndependentUpdate; return this; }
        public Tween SetDelay(float delay) { this.delay = delay; return this; }
        public Tween OnComplete(Action action) { onComplete = action; return this; }

        public Tween From()
        {
            Startup();
            (start, end) = (end, start);
            Apply(0);
            return this;
        }

        internal float Total => delay + duration * loops;

        /// <summary>Puts the tween at time t from its creation; true once its last loop has ended.</summary>
        internal bool Goto(float t)
        {
            t -= delay;
            if (t < 0 && !started) return false;
            if (!started) Startup();
            var done = loops >= 0 && t >= duration * loops;
            var cycles = duration > 0 ? Math.Max(t, 0) / duration : 1;
            var loop = done ? loops - 1 : (int)cycles;
            var p = done ? 1 : cycles - loop;
            Apply(loop % 2 == 1 ? 1 - p : p);
            return done;
        }

        internal virtual void Startup()
        {
            started = true;
            start = get();
            if (relative) end += start;
        }

        /// <summary>
        /// Progress is linear in this stub, whereas DOTween eases with OutQuad by default.
        /// </summary>
        internal virtual void Apply(float p) =>
            set(start + (end - start) * p + punch * ((1 - p) * MathF.Sin(p * vibrato * 2 * MathF.PI)));
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastAt;

        internal Sequence() : base(null, null, null, default, 0) { }

        public Sequence Append(Tween tween)
        {
            lastAt = Duration();
            return Insert(lastAt, tween);
        }

        public Sequence Join(Tween tween) => Insert(lastAt, tween);

        public Sequence Insert(float atPosition, Tween tween)
        {
            DOTween.tweens.Remove(tween);
            items.Add((atPosition, tween));
            duration = Duration();
            return this;
        }

        public float Duration() => items.Count == 0 ? 0 : items.Max(i => i.at + i.tween.Total);

        internal override void Startup() => started = true;

        internal override void Apply(float p)
        {
            foreach (var (at, tween) in items) tween.Goto(p * duration - at);
        }
    }

    public static class ShortcutExtensions
    {
        static Tween Axis(object target, Func<float> get, Action<float> set, float end, float duration) =>
            new Tween(target, () => new Vector3(get(), 0), v => set(v.x), new Vector3(end, 0), duration);

        public static Tween DOMove(this Transform t, Vector3 end, float duration) => new Tween(t, () => t.position, v => t.position = v, end, duration);
        public static Tween DOMoveX(this Transform t, float end, float duration) => Axis(t, () => t.position.x, x => t.position = t.position with { x = x }, end, duration);
        public static Tween DOMoveY(this Transform t, float end, float duration) => Axis(t, () => t.position.y, y => t.position = t.position with { y = y }, end, duration);
        public static Tween DORotate(this Transform t, Vector3 end, float duration) => new Tween(t, () => t.eulerAngles, v => t.eulerAngles = v, end, duration);
        public static Tween DOScaleY(this Transform t, float end, float duration) => Axis(t, () => t.localScale.y, y => t.localScale = t.localScale with { y = y }, end, duration);

        /// <summary>Shakes the scale by punch, vibrato times, and ends where it began.</summary>
        public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato) =>
            new Tween(t, () => t.localScale, v => t.localScale = v, Vector3.zero, duration) { relative = true, punch = punch, vibrato = vibrato };

        public static Tween DOFade(this CanvasGroup g, float end, float duration) => Axis(g, () => g.alpha, a => g.alpha = a, end, duration);
        public static Tween DOFade(this Text text, float end, float duration) => Axis(text, () => text.color.a, a => text.color = text.color with { a = a }, end, duration);
        public static Tween DOFade(this AudioSource source, float end, float duration) => Axis(source, () => source.volume, v => source.volume = v, end, duration);

        public static void DOKill(this Component target) => DOTween.tweens.RemoveAll(t => ReferenceEquals(t.target, target));
    }
}
