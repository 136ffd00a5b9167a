// Stand-in for DOTween (DG.Tweening, with the Pro DOTweenAnimation and the TMP DOText): tweens and
// sequences run on the engine stand-in's frame loop with their eases, delays, loops, ids and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }

    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        public object target;
        public float timeScale = 1f;
        public bool active = true;
        public TweenCallback onComplete, onPlay, onStepComplete;

        internal float m_duration, m_delay, m_position, m_delayLeft;
        internal int m_loops = 1, m_completedLoops;
        internal LoopType m_loopType = LoopType.Restart;
        internal Ease m_ease = DOTween.defaultEaseType;
        internal bool m_playing = true, m_started, m_complete, m_unscaled, m_autoKill = DOTween.defaultAutoKill;
        internal bool m_inSequence;
        internal bool m_relative, m_from;

        /// <summary>Captures start values the first time the tween runs.</summary>
        internal virtual void Startup() { }
        /// <summary>Applies the tween at the given time inside one loop.</summary>
        internal abstract void Apply(float loopTime, bool forwards);

        internal float Eased(float t)
        {
            if (m_duration <= 0) return 1f;
            float x = Mathf.Clamp01(t / m_duration);
            return Easing.Evaluate(m_ease, x);
        }

        internal bool TargetGone => target is UnityEngine.Object o && !o;

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Moves the tween on by dt; returns false when it has ended.</summary>
        internal void Advance(float dt)
        {
            if (!active || !m_playing || m_complete) return;
            if (m_delayLeft > 0) { m_delayLeft -= dt; if (m_delayLeft > 0) return; dt = -m_delayLeft; m_delayLeft = 0; }
            if (TargetGone) { DOTween.KillTween(this, false); return; }
            if (!m_started) { m_started = true; Startup(); Fire(onPlay); }
            m_position += dt * timeScale;
            while (m_duration > 0 && m_position >= m_duration && (m_loops < 0 || m_completedLoops < m_loops - 1))
            {
                m_position -= m_duration;
                m_completedLoops++;
                Apply(m_duration, (m_completedLoops - 1) % 2 == 0 || m_loopType != LoopType.Yoyo);
                Fire(onStepComplete);
                if (!active) return;
            }
            if (m_loops >= 0 && m_completedLoops >= m_loops - 1 && m_position >= m_duration)
            {
                m_position = m_duration;
                Finish();
                return;
            }
            Apply(m_position, m_loopType != LoopType.Yoyo || m_completedLoops % 2 == 0);
        }

        internal void Finish()
        {
            if (!m_started) { m_started = true; Startup(); }
            m_position = m_duration;
            if (m_loops > 0) m_completedLoops = m_loops - 1;
            Apply(m_duration, m_loopType != LoopType.Yoyo || m_completedLoops % 2 == 0);
            m_complete = true;
            m_playing = false;
            Fire(onStepComplete);
            Fire(onComplete);
            if (m_autoKill && !m_inSequence) DOTween.KillTween(this, false);
        }

        internal virtual void Restart()
        {
            m_complete = false;
            m_position = 0;
            m_completedLoops = 0;
            m_delayLeft = m_delay;
            m_playing = true;
            if (m_started) Apply(0, true);
        }

        /// <summary>A coroutine wait that lasts until the tween completes or is killed.</summary>
        internal sealed class Wait : YieldInstruction
        {
            readonly Tween m_tween;
            public Wait(Tween t) { m_tween = t; }
            internal override bool KeepWaiting => m_tween.active && !m_tween.m_complete;
        }
    }

    public class Tweener : Tween
    {
        internal Action m_startup;
        internal Action<float> m_apply;
        internal override void Startup() => m_startup?.Invoke();
        internal override void Apply(float loopTime, bool forwards)
        {
            float t = forwards ? loopTime : m_duration - loopTime;
            try { m_apply?.Invoke(Eased(t)); }
            catch (Exception e) when (TargetGone || e is NullReferenceException || e is MissingReferenceException) { DOTween.KillTween(this, false); }
        }
    }

    public class MissingReferenceException : Exception { }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween, TweenCallback callback)> m_items = new List<(float, Tween, TweenCallback)>();
        internal float m_lastAppendStart;
        float m_applied = -1f;

        internal override void Apply(float loopTime, bool forwards)
        {
            float t = forwards ? loopTime : m_duration - loopTime;
            float from = m_applied;
            foreach (var item in m_items.OrderBy(i => i.at).ToList())
            {
                if (!active) return;
                if (item.callback != null)
                {
                    if (item.at <= t && item.at > from || (item.at == 0 && from < 0 && t >= 0)) Fire(item.callback);
                    continue;
                }
                Tween tw = item.tween;
                if (tw == null) continue;
                float local = t - item.at;
                if (local < 0 && !tw.m_started) continue;
                if (!tw.m_started) { tw.m_started = true; tw.Startup(); }
                float full = tw.m_duration * Math.Max(1, tw.m_loops) + tw.m_delay;
                float lt = Mathf.Clamp(local - tw.m_delay, 0, full);
                int loops = tw.m_duration > 0 ? Math.Min((int)(lt / tw.m_duration), Math.Max(0, tw.m_loops - 1)) : 0;
                float inLoop = lt - loops * tw.m_duration;
                tw.m_completedLoops = loops;
                tw.m_position = inLoop;
                tw.Apply(inLoop, tw.m_loopType != LoopType.Yoyo || loops % 2 == 0);
                if (!tw.m_complete && local >= full && tw.m_loops >= 0)
                {
                    tw.m_complete = true;
                    tw.Fire(tw.onComplete);
                }
            }
            m_applied = t;
        }

        internal override void Restart()
        {
            m_applied = -1f;
            foreach (var i in m_items) if (i.tween != null) { i.tween.m_complete = false; i.tween.m_position = 0; }
            base.Restart();
        }

        internal void Recalc() => m_duration = m_items.Count == 0 ? 0 : m_items.Max(i => i.tween == null ? i.at : i.at + i.tween.m_delay + i.tween.m_duration * Math.Max(1, i.tween.m_loops));
    }

    public static class Easing
    {
        const float C1 = 1.70158f, C2 = C1 * 1.525f, C3 = C1 + 1f, C4 = 2f * Mathf.PI / 3f, C5 = 2f * Mathf.PI / 4.5f;

        static float OutBounce(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) return n * (x -= 1.5f / d) * x + 0.75f;
            if (x < 2.5 / d) return n * (x -= 2.25f / d) * x + 0.9375f;
            return n * (x -= 2.625f / d) * x + 0.984375f;
        }

        public static float Evaluate(Ease ease, float x)
        {
            double p = x;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1 - (float)Math.Cos(p * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(p * Math.PI / 2);
                case Ease.InOutSine: return -(float)(Math.Cos(Math.PI * p) - 1) / 2;
                case Ease.InQuad: return x * x;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - x) * (1 - x);
                case Ease.InOutQuad: return x < 0.5f ? 2 * x * x : 1 - (float)Math.Pow(-2 * p + 2, 2) / 2;
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - p, 3);
                case Ease.InOutCubic: return x < 0.5f ? 4 * x * x * x : 1 - (float)Math.Pow(-2 * p + 2, 3) / 2;
                case Ease.InQuart: return x * x * x * x;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - p, 4);
                case Ease.InOutQuart: return x < 0.5f ? 8 * x * x * x * x : 1 - (float)Math.Pow(-2 * p + 2, 4) / 2;
                case Ease.InQuint: return x * x * x * x * x;
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - p, 5);
                case Ease.InOutQuint: return x < 0.5f ? 16 * x * x * x * x * x : 1 - (float)Math.Pow(-2 * p + 2, 5) / 2;
                case Ease.InExpo: return x == 0 ? 0 : (float)Math.Pow(2, 10 * p - 10);
                case Ease.OutExpo: return x == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * p);
                case Ease.InOutExpo: return x == 0 ? 0 : x == 1 ? 1 : x < 0.5f ? (float)Math.Pow(2, 20 * p - 10) / 2 : (2 - (float)Math.Pow(2, -20 * p + 10)) / 2;
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - p * p);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - Math.Pow(p - 1, 2));
                case Ease.InOutCirc: return x < 0.5f ? (1 - (float)Math.Sqrt(1 - Math.Pow(2 * p, 2))) / 2 : ((float)Math.Sqrt(1 - Math.Pow(-2 * p + 2, 2)) + 1) / 2;
                case Ease.InBack: return C3 * x * x * x - C1 * x * x;
                case Ease.OutBack: return 1 + C3 * (float)Math.Pow(p - 1, 3) + C1 * (float)Math.Pow(p - 1, 2);
                case Ease.InOutBack: return x < 0.5f ? (float)(Math.Pow(2 * p, 2) * ((C2 + 1) * 2 * p - C2)) / 2 : (float)(Math.Pow(2 * p - 2, 2) * ((C2 + 1) * (p * 2 - 2) + C2) + 2) / 2;
                case Ease.InElastic: return x == 0 ? 0 : x == 1 ? 1 : -(float)(Math.Pow(2, 10 * p - 10) * Math.Sin((p * 10 - 10.75) * C4));
                case Ease.OutElastic: return x == 0 ? 0 : x == 1 ? 1 : (float)(Math.Pow(2, -10 * p) * Math.Sin((p * 10 - 0.75) * C4)) + 1;
                case Ease.InOutElastic: return x == 0 ? 0 : x == 1 ? 1 : x < 0.5f ? -(float)(Math.Pow(2, 20 * p - 10) * Math.Sin((20 * p - 11.125) * C5)) / 2 : (float)(Math.Pow(2, -20 * p + 10) * Math.Sin((20 * p - 11.125) * C5)) / 2 + 1;
                case Ease.InBounce: return 1 - OutBounce(1 - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return x < 0.5f ? (1 - OutBounce(1 - 2 * x)) / 2 : (1 + OutBounce(2 * x - 1)) / 2;
                case Ease.INTERNAL_Zero: return 1;
                // Flash, InFlash, OutFlash, InOutFlash and INTERNAL_Custom fall through to a
                // linear curve in this stub, unlike DOTween, which gives the flash eases their own
                // flashing curves.
                default: return x;
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static float timeScale = 1f;

        static DOTween()
        {
            Engine.OnFrameUpdate += Update;
            Engine.ResetHooks += () => s_tweens.Clear();
        }

        static void Update()
        {
            foreach (Tween t in s_tweens.ToList())
            {
                if (!t.active) { s_tweens.Remove(t); continue; }
                t.Advance((t.m_unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale);
            }
            s_tweens.RemoveAll(t => !t.active);
        }

        internal static T Add<T>(T t) where T : Tween { s_tweens.Add(t); return t; }
        internal static void Remove(Tween t) => s_tweens.Remove(t);

        internal static void KillTween(Tween t, bool complete)
        {
            if (t == null || !t.active) return;
            if (complete && !t.m_complete) { bool ak = t.m_autoKill; t.m_autoKill = false; t.Finish(); t.m_autoKill = ak; }
            t.active = false;
            t.m_playing = false;
            s_tweens.Remove(t);
            if (t is Sequence s) foreach (var i in s.m_items) if (i.tween != null) i.tween.active = false;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) => Make(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        internal static Color LerpColor(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        internal static Tweener Make<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, object target = null)
        {
            var tw = new Tweener { m_duration = duration, target = target };
            T start = default, end = endValue;
            bool captured = false;
            void Capture()
            {
                if (captured) return;
                captured = true;
                T current = getter();
                if (tw.m_relative) end = add(current, endValue);
                if (tw.m_from) { start = end; end = current; setter(start); }
                else start = current;
            }
            tw.m_startup = Capture;
            tw.m_apply = e => { Capture(); setter(lerp(start, end, e)); };
            return Add(tw);
        }

        public static Sequence Sequence() => Add(new Sequence());
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence();
            s.AppendInterval(delay).OnStepComplete(callback);
            s.m_unscaled = ignoreTimeScale;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_delay = delay; t.m_delayLeft = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType type) where T : Tween { t.m_loops = loops == 0 ? 1 : loops; t.m_loopType = type; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween { t.m_autoKill = autoKill; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.m_unscaled = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { t.m_relative = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }

        public static Tweener From(this Tweener t) { t.m_from = true; ApplyFrom(t); return t; }
        static void ApplyFrom(Tweener t) { t.m_startup?.Invoke(); t.m_apply?.Invoke(0f); }

        static Sequence Put(Sequence s, float at, Tween t)
        {
            if (t == null) return s;
            DOTween.Remove(t);
            t.m_inSequence = true;
            t.m_playing = false;
            s.m_items.Add((at, t, null));
            s.Recalc();
            return s;
        }

        public static Sequence Append(this Sequence s, Tween t) { s.m_lastAppendStart = s.m_duration; return Put(s, s.m_duration, t); }
        public static Sequence Join(this Sequence s, Tween t) => Put(s, s.m_lastAppendStart, t);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.m_lastAppendStart = s.m_duration; s.m_duration += interval; s.m_items.Add((s.m_duration, null, null)); return s; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsInitialized(this Tween t) => t != null && t.m_started;
        /// <summary>
        /// With infinite loops (-1) this stub returns the length of one loop, where DOTween returns
        /// infinity when includeLoops is true.
        /// </summary>
        public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0 : includeLoops && t.m_loops > 0 ? t.m_duration * t.m_loops : t.m_duration;
        public static void Kill(this Tween t, bool complete = false) => DOTween.KillTween(t, complete);
        public static void Complete(this Tween t) => Complete(t, false);
        /// <summary>
        /// withCallbacks is ignored in this stub: Finish always fires onStepComplete and
        /// onComplete, and a Sequence's inner callbacks are handled only by its own Apply.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active || t.m_complete || t.m_loops < 0) return;
            t.Finish();
        }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) { t.m_playing = true; if (!t.m_inSequence) DOTween.Remove(t); if (!t.m_inSequence) DOTween.Add(t); } return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.m_playing = false; return t; }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active) return;
            if (changeDelayTo >= 0) t.m_delay = changeDelayTo;
            t.Restart();
            if (!includeDelay) t.m_delayLeft = 0;
            DOTween.Remove(t);
            DOTween.Add(t);
        }
        public static YieldInstruction WaitForCompletion(this Tween t) => new Tween.Wait(t);
    }

    /// <summary>The DO* shortcuts the game calls, on transforms, UI graphics, canvas groups, audio and text.</summary>
    public static class ShortcutExtensions
    {
        static Tweener F(object target, Func<float> g, Action<float> s, float end, float d) => DOTween.Make(g, s, end, d, (a, b, t) => a + (b - a) * t, (a, b) => a + b, target);
        static Tweener V3(object target, Func<Vector3> g, Action<Vector3> s, Vector3 end, float d) => DOTween.Make(g, s, end, d, Vector3.LerpUnclamped, (a, b) => a + b, target);
        static Tweener V2(object target, Func<Vector2> g, Action<Vector2> s, Vector2 end, float d) => DOTween.Make(g, s, end, d, Vector2.LerpUnclamped, (a, b) => a + b, target);
        static Tweener C(object target, Func<Color> g, Action<Color> s, Color end, float d) => DOTween.Make(g, s, end, d, DOTween.LerpColor, (a, b) => a + b, target);

        /// <summary>
        /// The snapping argument is ignored here and in DOLocalMove, DOLocalMoveX and DOAnchorPos,
        /// unlike DOTween, which rounds the tweened values to whole numbers when snapping is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 end, float d, bool snapping = false) => V3(t, () => t.position, v => t.position = v, end, d);
        public static Tweener DOLocalMove(this Transform t, Vector3 end, float d, bool snapping = false) => V3(t, () => t.localPosition, v => t.localPosition = v, end, d);
        public static Tweener DOLocalMoveX(this Transform t, float end, float d, bool snapping = false) => F(t, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), end, d);
        public static Tweener DOScale(this Transform t, Vector3 end, float d) => V3(t, () => t.localScale, v => t.localScale = v, end, d);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion end, float d) { Quaternion q0 = default; return DOTween.Make(() => { q0 = t.rotation; return 0f; }, x => t.rotation = Quaternion.Slerp(q0, end, x), 1f, d, (a, b, k) => a + (b - a) * k, (a, b) => a + b, t); }
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float d, bool snapping = false) => V2(t, () => t.anchoredPosition, v => t.anchoredPosition = v, end, d);
        public static Tweener DOFade(this AudioSource s, float end, float d) => F(s, () => s.volume, v => s.volume = v, end, d);
        public static Tweener DOColor(this Graphic g, Color end, float d) => C(g, () => g.color, c => g.color = c, end, d);
        public static Tweener DOFillAmount(this Image i, float end, float d) => F(i, () => i.fillAmount, v => i.fillAmount = v, end, d);

        /// <summary>Types the text in: the shown prefix grows with the tween.</summary>
        public static Tweener DOText(this TMP_Text t, string end, float d, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null) =>
            F(t, () => 0f, x => t.text = end.Substring(0, (int)Math.Round(Mathf.Clamp01(x) * end.Length)), 1f, d).SetEase(Ease.Linear);
    }

    public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation, PunchScale, ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize, CameraPixelRect, CameraRect, UIWidthHeight }

    /// <summary>The Pro inspector component: one tween (by id) built from its fields, played by id.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType = DOTweenAnimationType.Scale;
        public string id = "";
        public float duration = 0.3f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public bool autoPlay = true;
        public bool autoKill = true;
        public bool isRelative, isFrom, isIndependentUpdate;
        public Vector3 endValueV3 = Vector3.one;
        public UnityEngine.Events.UnityEvent onComplete = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent onPlay = new UnityEngine.Events.UnityEvent();
        public Tween tween;

        void Awake() => CreateTween();

        public void CreateTween()
        {
            if (tween != null && tween.active) tween.Kill();
            Transform t = transform;
            switch (animationType)
            {
                case DOTweenAnimationType.LocalMove: tween = t.DOLocalMove(endValueV3, duration); break;
                // Only LocalMove gets its own tween in this stub; every other animation type,
                // including Move, Rotate, Color, Fade and Text, falls through to a scale tween on
                // the transform, unlike DOTween Pro, which builds the tween each type names.
                default: tween = t.DOScale(endValueV3, duration); break;
            }
            tween.SetTarget(gameObject).SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill).SetUpdate(isIndependentUpdate)
                .OnComplete(() => onComplete?.Invoke()).OnPlay(() => onPlay?.Invoke());
            tween.SetEase(easeType);
            if (isRelative) tween.SetRelative();
            if (isFrom) ((Tweener)tween).From();
            if (!autoPlay) tween.Pause();
        }

        IEnumerable<DOTweenAnimation> OnObject(string byId) => GetComponents<DOTweenAnimation>().Where(a => byId == null || a.id == byId);

        static void RestartOne(DOTweenAnimation a)
        {
            if (a.tween == null || !a.tween.active) a.CreateTween();
            a.tween.Restart();
        }

        public void DORestart() { foreach (var a in OnObject(null)) RestartOne(a); }
        public void DORestartById(string id) { foreach (var a in OnObject(id)) RestartOne(a); }
        public void DOComplete() { foreach (var a in OnObject(null)) if (a.tween != null && a.tween.active) a.tween.Complete(); }
        public List<Tween> GetTweens() => OnObject(null).Where(a => a.tween != null).Select(a => a.tween).ToList();

        void OnDestroy() { if (tween != null && tween.active) tween.Kill(); }
    }
}
