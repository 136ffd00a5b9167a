// Stand-in for the Unity player loop: object registry, activation messages in Unity's order,
// simulated frames, coroutines, Invoke, end-of-frame Destroy, Instantiate and scene builds.
// The host (host/) drives it with Step and registers the scene builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Object> s_objects = new List<Object>();
        static readonly List<Component> s_components = new List<Component>();
        static readonly HashSet<Component> s_awoken = new HashSet<Component>();
        static readonly HashSet<Component> s_enabledCalled = new HashSet<Component>();
        static readonly HashSet<Component> s_started = new HashSet<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_messageCache = new Dictionary<(Type, string), MethodInfo>();

        static int s_buildDepth;
        static readonly List<Component> s_buildPending = new List<Component>();
        internal static bool s_buildingPrefab;
        internal static Scene s_buildScene;

        /// <summary>Called once a frame before Update, after the input state is set (Rewired reads its presses here).</summary>
        public static event Action OnBeforeUpdate;
        /// <summary>Called once a frame after the coroutines (DOTween runs its tweens here).</summary>
        public static event Action OnFrameUpdate;
        /// <summary>Called at the very end of a frame, after destroys and scene loads (input resets here).</summary>
        public static event Action OnFrameEnd;
        /// <summary>Called by Application.Quit.</summary>
        public static event Action OnQuit;
        public static bool QuitRequested { get; internal set; }

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        // ------------------------------------------------------------------ registry

        internal static void Register(Object o)
        {
            s_objects.Add(o);
            if (o is GameObject go) s_gameObjects.Add(go);
        }

        internal static Scene SceneForNewObject => s_buildDepth > 0 && s_buildScene.IsValid() ? s_buildScene : SceneManager.GetActiveScene();

        public static IEnumerable<GameObject> AllGameObjects() => s_gameObjects.Where(g => Object.Alive(g) && !g.IsPrefab).ToList();

        internal static int RootIndex(Transform t) => AllGameObjects().Where(g => g.transform.parent == null && g.scene == t.gameObject.scene).ToList().IndexOf(t.gameObject);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_components.ToList())
                        if (Object.Alive(c) && type.IsInstanceOfType(c)) yield return c;
                }
            }
            else
            {
                foreach (Object o in s_objects.ToList())
                    if (Object.Alive(o) && type.IsInstanceOfType(o) && !(o is GameObject g && (g.IsPrefab || (!includeInactive && !g.activeInHierarchy))))
                        yield return o;
            }
        }

        internal static GameObject FindGameObject(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!path.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        public static object New(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
        }

        // ------------------------------------------------------------------ messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1)
        {
            var key = (type, name + "/" + argCount);
            if (s_messageCache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(AllInstance).FirstOrDefault(x => x.Name == name && (argCount < 0 || x.GetParameters().Length == argCount) && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_messageCache[key] = m;
            return m;
        }

        /// <summary>Calls a message (private ones too, most-derived declaration); an exception is logged, as Unity does.</summary>
        public static object CallMessage(object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static object CallByName(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? FindMethod(target.GetType(), name);
            if (m == null) { Debug.LogError($"Trying to call method {target.GetType().Name}.{name} that does not exist"); return null; }
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        /// <summary>
        /// No missing receiver is ever reported, because CallByNameQuiet drops an absent method
        /// silently, unlike Unity's SendMessage, whose default RequireReceiver option logs an error
        /// when nothing handles the message.
        /// </summary>
        internal static void SendMessage(GameObject go, string method, object value, bool broadcast)
        {
            IEnumerable<Component> comps = broadcast ? go.transform.Collect<Component>(false) : go.GetComponents<Component>();
            foreach (Component c in comps.ToList())
                if (c is MonoBehaviour) CallByNameQuiet(c, method, value);
        }

        static void CallByNameQuiet(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? FindMethod(target.GetType(), name);
            if (m == null) return;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static void Awake(Component c)
        {
            if (!s_awoken.Add(c)) return;
            CallMessage(c, "Awake");
        }

        static void Enable(Component c)
        {
            if (!(c is Behaviour b) || !b.m_enabled || !Object.Alive(c) || !c.gameObject.activeInHierarchy) return;
            if (!s_enabledCalled.Add(c)) return;
            CallMessage(c, "OnEnable");
        }

        static void Disable(Component c)
        {
            if (!s_enabledCalled.Remove(c)) return;
            CallMessage(c, "OnDisable");
        }

        static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.m_children.ToList())
                foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        /// <summary>Runs Awake and OnEnable on every component of the subtree that is now active.</summary>
        static void ActivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root).ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToList())
                {
                    if (!Object.Alive(c) || s_buildPending.Contains(c)) continue;
                    if (!go.activeInHierarchy) break;
                    Awake(c);
                    Enable(c);
                }
            }
        }

        static void DeactivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root).ToList())
            {
                foreach (Component c in go.m_components.ToList())
                    if (s_enabledCalled.Contains(c)) Disable(c);
                s_coroutines.RemoveAll(co => co.m_owner != null && co.m_owner.m_gameObject == go && Finish(co));
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (s_buildDepth > 0 && go.m_components.Any(c => s_buildPending.Contains(c))) return;
            bool now = go.activeInHierarchy;
            if (now && !wasActive) ActivateTree(go);
            else if (!now && wasActive) DeactivateTree(go);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_activeSelf == value) return;
            bool was = go.activeInHierarchy;
            go.m_activeSelf = value;
            ActivationChanged(go, was);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_enabled == value) return;
            b.m_enabled = value;
            if (s_buildPending.Contains(b) || b.m_gameObject == null || !b.m_gameObject.activeInHierarchy) return;
            if (value) { Awake(b); Enable(b); }
            else Disable(b);
        }

        // ------------------------------------------------------------------ components

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException($"Can't add component of type {type.Name}");
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !typeof(Transform).IsAssignableFrom(req) && go.GetComponent(req) == null)
                        AddComponent(go, MapAbstract(req) ?? req);

            var c = (Component)New(type);
            c.m_gameObject = go;
            go.m_components.Add(c);
            Register(c);
            s_components.Add(c);

            if (s_buildDepth > 0) { s_buildPending.Add(c); return c; }
            Build(() => s_buildPending.Add(c));
            return c;
        }

        /// <summary>
        /// Builds a scene part or prefab: everything created inside is filled with serialized
        /// defaults first, and only then Awake/OnEnable run, as at a Unity scene load.
        /// </summary>
        public static void Build(Action build)
        {
            s_buildDepth++;
            try
            {
                build();
                if (s_buildDepth == 1) FillPending();
            }
            finally { s_buildDepth--; }
            if (s_buildDepth > 0) return;
            var pending = s_buildPending.ToList();
            s_buildPending.Clear();
            s_filled = 0;
            foreach (GameObject root in pending.Select(c => c.gameObject).Distinct().ToList())
            {
                if (!Object.Alive(root) || !root.activeInHierarchy) continue;
                foreach (Component c in root.m_components.ToList())
                {
                    if (!Object.Alive(c) || !root.activeInHierarchy) continue;
                    Awake(c);
                    Enable(c);
                }
            }
        }

        static int s_filled;

        /// <summary>
        /// Inside a build: fills the serialized defaults of what was built so far, so the builder can
        /// then set what the rules get wrong before anything wakes.
        /// </summary>
        public static void FillPending()
        {
            for (; s_filled < s_buildPending.Count; s_filled++)
            {
                Component c = s_buildPending[s_filled];
                if (Object.Alive(c)) FillDefaults(c, c.gameObject);
            }
        }

        /// <summary>Builds a prefab: a detached object that is never active and receives no messages.</summary>
        public static GameObject BuildPrefab(string name, Action<GameObject> build)
        {
            bool was = s_buildingPrefab;
            GameObject go = null;
            s_buildingPrefab = true;
            try { Build(() => { go = new GameObject(name); build?.Invoke(go); }); }
            finally { s_buildingPrefab = was; }
            return go;
        }

        // ------------------------------------------------------------------ destroy

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            s_destroyQueue.Add((obj, t <= 0 ? -1f : Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DeactivateTree(go);
                foreach (GameObject g in Subtree(go).Reverse().ToList())
                {
                    foreach (Component c in g.m_components.ToList()) KillComponent(c);
                    g.m_destroyed = true;
                    s_gameObjects.Remove(g);
                    s_objects.Remove(g);
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Component c)
            {
                Disable(c);
                KillComponent(c);
                c.m_gameObject?.m_components.Remove(c);
            }
            else
            {
                CallMessage(obj, "OnDisable");
                CallMessage(obj, "OnDestroy");
                obj.m_destroyed = true;
                s_objects.Remove(obj);
            }
        }

        static void KillComponent(Component c)
        {
            if (c.m_destroyed) return;
            s_enabledCalled.Remove(c);
            if (s_awoken.Remove(c)) CallMessage(c, "OnDestroy");
            c.m_destroyed = true;
            s_started.Remove(c);
            s_components.Remove(c);
            s_objects.Remove(c);
            s_coroutines.RemoveAll(co => co.m_owner == c && Finish(co));
            s_invokes.RemoveAll(i => i.owner == c);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = (target as GameObject) ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_scene = SceneManager.DontDestroyOnLoadScene;
        }

        // ------------------------------------------------------------------ coroutines and invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine continue failure: routine is null"); return null; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine };
            co.m_stack.Push(routine);
            Advance(co);
            if (!co.m_done) s_coroutines.Add(co);
            return co;
        }

        static bool Finish(Coroutine co) { co.m_done = true; return true; }

        /// <summary>Runs the coroutine until its next wait; returns when it waits or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                if (!Object.Alive(co.m_owner)) { co.m_done = true; return; }
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_done = true; return; }
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.m_done = true; return; }
                    continue;
                }
                object y = top.Current;
                co.m_waitFor = y;
                co.m_frame = Time.frameCount;
                co.m_endOfFrame = false;
                switch (y)
                {
                    case IEnumerator nested:
                        co.m_stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_done) continue;
                        return;
                    case WaitForSeconds w:
                        co.m_waitUntil = Time.time + w.m_seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_endOfFrame = true;
                        return;
                    default:
                        return;
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_waitFor)
            {
                case Coroutine other: return other.m_done;
                case WaitForSeconds _: return Time.time >= co.m_waitUntil - 1e-5f;
                // This blocks the whole frame on the request's task until it finishes, unlike
                // Unity, which keeps running frames while a web request is pending.
                case Networking.UnityWebRequestAsyncOperation web: web.m_task.Wait(); return true;
                case AsyncOperation op: return op.isDone;
                case YieldInstruction yi: return !yi.KeepWaiting;
                default: return co.m_frame < Time.frameCount;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToList())
            {
                if (co.m_done || co.m_endOfFrame != endOfFrame) continue;
                if (!Object.Alive(co.m_owner) || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; continue; }
                if (!endOfFrame && !Ready(co)) continue;
                Advance(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co == null || co.m_owner != owner) return;
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner && c.m_root == routine).ToList()) StopCoroutine(owner, co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string method)
        {
            // This matches any running coroutine whose iterator type name contains the method name
            // in angle brackets, unlike Unity, which stops only coroutines started through the
            // string overload of StartCoroutine.
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner && c.m_root.GetType().Name.Contains("<" + method + ">")).ToList()) StopCoroutine(owner, co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner).ToList()) StopCoroutine(owner, co);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) => s_invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_invokes.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToList())
            {
                if (!s_invokes.Contains(e) || Time.time < e.at - 1e-5f) continue;
                if (!Object.Alive(e.owner)) { s_invokes.Remove(e); continue; }
                if (e.repeat > 0) e.at += e.repeat; else s_invokes.Remove(e);
                if (e.owner.gameObject.activeInHierarchy || e.repeat <= 0) CallByName(e.owner, e.method, null);
            }
        }

        // ------------------------------------------------------------------ the frame

        static IEnumerable<Behaviour> LiveBehaviours() => s_components.OfType<Behaviour>().Where(b => b.isActiveAndEnabled && !s_buildPending.Contains(b)).ToList();

        static void RunStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (s_started.Contains(b) || !s_enabledCalled.Contains(b)) continue;
                s_started.Add(b);
                object r = CallMessage(b, "Start");
                if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }
        }

        static void RunMessage(string name)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (s_started.Contains(b) && b.isActiveAndEnabled && FindMethod(b.GetType(), name, 0) != null)
                    CallMessage(b, name);
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            RunStarts();
            Time.s_inFixedStep = true;
            // Nothing caps how many fixed steps one frame may run, unlike Unity, which stops
            // catching up at Time.maximumDeltaTime; at timeScale 3, for example, each frame adds
            // 0.05 s, so with the default 0.02 step, frames run two or three FixedUpdates.
            while (Time.ConsumeFixedStep()) { RunMessage("FixedUpdate"); Physics2D.Simulate(); }
            Time.s_inFixedStep = false;
            // Input is updated only after the fixed steps, so FixedUpdate sees the previous
            // frame's presses, unlike Unity, which updates input before FixedUpdate.
            Input.BeginFrame();
            OnBeforeUpdate?.Invoke();
            EventSystems.EventSystem.ProcessFrame();
            RunMessage("Update");
            RunCoroutines(false);
            RunInvokes();
            OnFrameUpdate?.Invoke();
            RunMessage("LateUpdate");
            RunCoroutines(true);
            foreach (var d in s_destroyQueue.ToList())
            {
                if (d.at >= 0 && Time.time < d.at) continue;
                s_destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            SceneManager.ProcessLoads();
            OnFrameEnd?.Invoke();
        }

        /// <summary>Runs frames for the given simulated seconds (unscaled).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.unscaledDeltaTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Destroys every object and resets time, scenes and the caches (a fresh engine).</summary>
        public static void Reset()
        {
            foreach (Object o in s_objects.ToList())
                if (o is GameObject go && go.transform.parent == null) DestroyNow(go);
            foreach (Object o in s_objects.ToList()) o.m_destroyed = true;
            s_objects.Clear(); s_gameObjects.Clear(); s_components.Clear();
            s_awoken.Clear(); s_enabledCalled.Clear(); s_started.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear(); s_buildPending.Clear();
            s_buildDepth = 0;
            s_filled = 0;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            PlayerPrefs.Reset();
            Application.OpenedUrls.Clear();
            SceneManager.Reset();
            Resources.Reset();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins (tweens, input, event system) clear their state here.</summary>
        public static event Action ResetHooks;

        /// <summary>
        /// Quitting only sets QuitRequested and raises OnQuit; no OnApplicationQuit message reaches
        /// any component, and Step keeps working if called, unlike Unity, which sends
        /// OnApplicationQuit to every active script and then closes the player.
        /// </summary>
        internal static void Quit()
        {
            QuitRequested = true;
            OnQuit?.Invoke();
        }
    }
}
