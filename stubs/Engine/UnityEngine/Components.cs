// Stand-in for Unity's built-in components and assets the game uses: Canvas, CanvasGroup, sprites and
// renderers (no drawing), Animator (state name, parameters, normalized time running to 1 in a
// second), AudioSource (silent; plays for its clip's length), AudioClip, 2D colliders and particles.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public struct SortingLayer
    {
        static readonly System.Collections.Generic.List<string> s_names = new System.Collections.Generic.List<string> { "Default" };
        public static int NameToID(string name) { if (!s_names.Contains(name)) s_names.Add(name); return s_names.IndexOf(name); }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public float planeDistance { get; set; } = 100f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB24 = 3 }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; Engine.Register(this); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        Texture2D() { m_pixels = new Color[0]; }
        /// <summary>
        /// This does nothing here. In Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 100, 100);
        public Vector2 pivot { get; set; } = new Vector2(50, 50);
        public float pixelsPerUnit { get; set; } = 100f;
        public Vector4 border { get; set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var s = new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
            Engine.Register(s);
            return s;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader with the given name, even for names no shader has.
        /// Unity's Shader.Find returns null when no shader matches.
        /// </summary>
        public static Shader Find(string name) { var s = new Shader { name = name }; Engine.Register(s); return s; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; Engine.Register(this); }
        public Material(Material source) { shader = source?.shader; color = source?.color ?? Color.white; Engine.Register(this); }
        Material() { }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float v) => m_values[name] = v;
        /// <summary>
        /// Integer ids are stored under their decimal text, so a value set by id cannot be read
        /// back by its property name. GetFloat gives 0 for anything unset. In Unity, ids from
        /// Shader.PropertyToID and names reach the same property, and unset properties read the
        /// shader's default.
        /// </summary>
        public void SetFloat(int id, float v) => m_values[id.ToString()] = v;
        public float GetFloat(string name) => m_values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color c) => m_values[name] = c;
        public void SetInt(string name, int v) => m_values[name] = v;
    }

    public sealed class Font : Object
    {
        public int fontSize { get; set; } = 14;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; }
        /// <summary>
        /// This is always a unit box at the transform's position. Unity derives renderer bounds
        /// from the drawn mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
        /// <summary>
        /// Here this only means enabled and active. In Unity it means some camera is rendering the
        /// object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    // ------------------------------------------------------------------ animation

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Hermite curve through its keys, clamped outside them, as Unity evaluates it.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Curve = keys.ToList(); }
        public Keyframe[] keys { get => m_Curve.ToArray(); set => m_Curve = value.ToList(); }
        public int length => m_Curve.Count;
        public Keyframe this[int i] => m_Curve[i];
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));

        public float Evaluate(float t)
        {
            if (m_Curve == null || m_Curve.Count == 0) return 0f;
            var k = m_Curve.OrderBy(x => x.time).ToList();
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Count - 1].time) return k[k.Count - 1].value;
            int i = k.FindLastIndex(x => x.time <= t);
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float u = (t - a.time) / dt, u2 = u * u, u3 = u2 * u;
            return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * dt * a.outTangent + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * dt * b.inTangent;
        }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    /// <summary>Keeps the current state, its normalized time (1 per second) and the parameters.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        readonly HashSet<string> m_triggers = new HashSet<string>();
        string m_state = "";
        float m_time;

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public static int StringToHash(string name)
        {
            unchecked { int h = 23; foreach (char c in name) h = h * 31 + c; return h; }
        }

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; m_time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime; }
        public void Play(int hash, int layer = -1, float normalizedTime = 0f) { m_state = "#" + hash; m_time = normalizedTime; }
        /// <summary>
        /// The fade duration is ignored, so the state switches at once with normalized time 0.
        /// Unity blends over the given duration.
        /// </summary>
        public void CrossFade(string stateName, float duration) => Play(stateName);
        public void CrossFade(string stateName, float duration, int layer) => Play(stateName);
        public void CrossFade(string stateName, float duration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
        public void SetTrigger(string name) { m_triggers.Add(name); m_params[name] = true; }
        public void SetTrigger(int id) => SetTrigger("#" + id);
        public void SetBool(string name, bool v) => m_params[name] = v;
        public void SetBool(int id, bool v) => m_params["#" + id] = v;
        public bool GetBool(string name) => m_params.TryGetValue(name, out object v) && v is bool b && b;
        public bool GetBool(int id) => GetBool("#" + id);
        public void SetFloat(string name, float v) => m_params[name] = v;
        public void SetFloat(int id, float v) => m_params["#" + id] = v;
        public float GetFloat(string name) => m_params.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int v) => m_params[name] = v;
        public void SetInteger(int id, int v) => m_params["#" + id] = v;
        public void Update(float deltaTime) => m_time += deltaTime * speed;

        void Update() => m_time += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
    }

    // ------------------------------------------------------------------ audio

    /// <summary>A silent clip; its length comes from its JSON ({"length": seconds}), else 0.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int channels { get; set; } = 2;
    }

    /// <summary>Plays silently: isPlaying stays true for the clip's length (always, when looped) until stopped.</summary>
    public sealed class AudioSource : Behaviour
    {
        float m_time;
        bool m_playing, m_paused;
        float m_delay;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => m_playing && !m_paused && m_delay <= 0f;
        public float time { get => m_time; set => m_time = value; }
        /// <summary>What was last played with PlayOneShot (silent).</summary>
        public AudioClip lastOneShot { get; private set; }

        public void Play() { m_playing = clip != null; m_paused = false; m_time = 0f; m_delay = 0f; }
        /// <summary>
        /// The delay argument is ignored and playback starts at once. Unity waits that many samples
        /// first.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); m_delay = delay; }
        public void Stop() { m_playing = false; m_paused = false; m_time = 0f; }
        public void Pause() { if (m_playing) m_paused = true; }
        public void UnPause() => m_paused = false;
        public void PlayOneShot(AudioClip c) => lastOneShot = c;
        public void PlayOneShot(AudioClip c, float volumeScale) => lastOneShot = c;

        void Awake() { if (playOnAwake && clip != null) Play(); }

        void Update()
        {
            if (!m_playing || m_paused) return;
            if (m_delay > 0f) { m_delay -= Time.unscaledDeltaTime; return; }
            m_time += Time.unscaledDeltaTime * Math.Abs(pitch);
            if (clip == null || m_time < clip.length) return;
            if (loop) m_time = clip.length > 0 ? m_time % clip.length : 0f;
            else { m_playing = false; m_time = 0f; }
        }
    }

    // ------------------------------------------------------------------ physics 2D

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        static readonly List<string> s_layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public static int NameToLayer(string name)
        {
            int i = s_layers.IndexOf(name);
            // An unknown name is appended and gets the next index, so this never returns -1 for a
            // non-empty name. Unity returns -1 for any layer name that is not defined.
            if (i < 0 && !string.IsNullOrEmpty(name)) { s_layers.Add(name); i = s_layers.Count - 1; }
            return i;
        }
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);
        public bool OverlapPoint(Vector2 p) => bounds.Contains(new Vector3(p.x, p.y, bounds.center.z));
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>Sweeps these bounds along the direction; each hit's centroid is where the sweep stops short of another collider.</summary>
        public int Cast(Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            Bounds b = bounds;
            const int steps = 32;
            // An infinite distance becomes 0 here, so every sweep step stays at the start
            // position. Unity casts without a length limit.
            float d = float.IsInfinity(distance) ? 0 : distance;
            var others = Object.FindObjectsOfType<Collider2D>().Where(c => c != this && c.isActiveAndEnabled && (filter.useTriggers || !c.isTrigger)
                && (!filter.useLayerMask || (filter.layerMask.value & (1 << c.gameObject.layer)) != 0)).ToList();
            Vector3 last = b.center;
            for (int i = 1; i <= steps; i++)
            {
                Vector3 c = b.center + (Vector3)(direction.normalized * (d * i / steps));
                var moved = new Bounds(c, b.size);
                Collider2D hit = others.FirstOrDefault(o => Overlaps(moved, o.bounds));
                // Only the first overlap found is written, and the method returns at most 1. Unity
                // fills the results array with every hit, nearest first, up to its length.
                if (hit != null && results.Length > 0)
                {
                    results[0] = new RaycastHit2D { collider = hit, point = c, centroid = last, distance = Vector3.Distance(b.center, last) };
                    return 1;
                }
                last = c;
            }
            return 0;
        }

        static bool Overlaps(Bounds a, Bounds b) => a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0));
            }
        }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        /// <summary>
        /// Velocity is only stored. Nothing moves the transform from it here, unlike Unity, which
        /// integrates velocity for dynamic bodies each physics step.
        /// </summary>
        public Vector2 velocity { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 p) => transform.position = p;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    /// <summary>2D queries answered from the colliders' bounds (a ray at a point finds what covers that point); trigger messages from overlaps.</summary>
    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        static bool Overlap(Bounds a, Bounds b) => a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;

        static void Send(Collider2D to, string message, Collider2D other)
        {
            if (!Object.Alive(to)) return;
            foreach (MonoBehaviour b in to.GetComponents<MonoBehaviour>())
                if (b.isActiveAndEnabled) Engine.CallMessage(b, message, other);
        }

        /// <summary>After each fixed step: pairs where one is a trigger and one has a rigidbody get OnTriggerEnter2D/Stay2D/Exit2D.</summary>
        internal static void Simulate()
        {
            var cols = Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (!(a.isTrigger || b.isTrigger) || (a.attachedRigidbody == null && b.attachedRigidbody == null)) continue;
                    if (Overlap(a.bounds, b.bounds)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            foreach (var (a, b) in now)
            {
                string m = s_touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(a, m, b);
                Send(b, m, a);
            }
            foreach (var (a, b) in s_touching.Where(p => !now.Contains(p)).ToList())
            {
                Send(a, "OnTriggerExit2D", b);
                Send(b, "OnTriggerExit2D", a);
            }
            s_touching = now;
        }

        static Physics2D() { Engine.ResetHooks += () => s_touching.Clear(); }

        static IEnumerable<Collider2D> At(Vector2 p) => Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled && c.OverlapPoint(p))
            .OrderByDescending(c => c.GetComponentInParent<Canvas>(true)?.sortingOrder ?? 0);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, Mathf.Infinity);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, -1);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // Direction, distance and layerMask are ignored: the hit is whatever covers the origin
            // point, taking the highest canvas sortingOrder first. Unity casts along the direction
            // and filters by the mask.
            Collider2D c = At(origin).FirstOrDefault();
            return new RaycastHit2D { collider = c, point = origin };
        }
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            var hits = At(origin).Where(c => filter.useTriggers || !c.isTrigger).ToList();
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = new RaycastHit2D { collider = hits[i], point = origin };
            return n;
        }
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            results.AddRange(At(origin).Where(c => filter.useTriggers || !c.isTrigger).Select(c => new RaycastHit2D { collider = c, point = origin }));
            return results.Count;
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => At(origin).Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
        public static Collider2D OverlapPoint(Vector2 point) => At(point).FirstOrDefault();
        public static RaycastHit2D GetRayIntersection(Ray ray) => Raycast(ray.origin, ray.direction);
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance) => Raycast(ray.origin, ray.direction);
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int mask) => Raycast(ray.origin, ray.direction);
    }

    // ------------------------------------------------------------------ particles

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        bool m_playing;
        public bool isPlaying => m_playing;
        public void Play() => m_playing = true;
        public void Play(bool withChildren) => m_playing = true;
        public void Stop() => m_playing = false;
        public void Stop(bool withChildren) => m_playing = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior b) => m_playing = false;
        public void Pause() => m_playing = false;
        public void Clear() { }
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            /// <summary>
            /// main builds a fresh struct on every read, and these are plain auto-properties.
            /// Anything written through main is therefore lost and never reaches the particle
            /// system. In Unity, MainModule setters write straight through to the system.
            /// </summary>
            public MinMaxGradient startColor { get; set; }
            public float duration { get; set; }
            public bool loop { get; set; }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }

        /// <summary>Unity's value-over-time curve; the game reads curveMin and curveMax.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float curveMultiplier;
            public AnimationCurve curveMin;
            public AnimationCurve curveMax;
            public float constantMin;
            public float constantMax;
            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constantMin = constant; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
            public float Evaluate(float t) => Evaluate(t, 1f);
            public float Evaluate(float t, float lerp)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
                    case ParticleSystemCurveMode.Curve: return (curveMax?.Evaluate(t) ?? 0) * curveMultiplier;
                    default: return Mathf.Lerp(curveMin?.Evaluate(t) ?? 0, curveMax?.Evaluate(t) ?? 0, lerp) * curveMultiplier;
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters it is given; FindMatchingGroups makes groups by name.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// This accepts any name and always returns true, and GetFloat fails until the name has
        /// been set once. Unity returns false for names that are not exposed parameters.
        /// </summary>
        public bool SetFloat(string name, float value) { m_floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_floats.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // A missing path always produces and caches a new group under that name, so there is
            // always exactly one result. Unity returns only groups that exist in the mixer, which
            // may be none.
            if (!m_groups.TryGetValue(subPath ?? "", out AudioMixerGroup g))
            {
                g = new AudioMixerGroup { name = subPath ?? "Master", audioMixer = this };
                Engine.Register(g);
                m_groups[subPath ?? ""] = g;
            }
            return new[] { g };
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
