// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder the host registers under
// its name; a single-mode load destroys every object not marked DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_handle;
        internal Scene(int handle) { m_handle = handle; }
        internal SceneManager.SceneData Data => SceneManager.Get(m_handle);

        public int handle => m_handle;
        public string name => Data?.name;
        /// <summary>
        /// The path is always built from a fixed folder and the scene name, while Unity returns the
        /// scene file's real asset path.
        /// </summary>
        public string path => Data == null ? "" : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() { Scene self = this; return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.scene == self).ToArray(); }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
        public bool Equals(Scene o) => m_handle == o.m_handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static readonly List<string> s_buildOrder = new List<string>();
        static readonly Dictionary<int, SceneData> s_scenes = new Dictionary<int, SceneData>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static readonly List<(Scene scene, AsyncOperation op)> s_pendingUnloads = new List<(Scene, AsyncOperation)>();
        static int s_nextHandle = 1;
        static Scene s_active;
        internal static float s_loadTime;
        static Scene s_ddol;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData Get(int handle) => s_scenes.TryGetValue(handle, out SceneData d) ? d : null;

        /// <summary>The scene that DontDestroyOnLoad moves objects into.</summary>
        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (!s_ddol.IsValid()) s_ddol = NewScene("DontDestroyOnLoad", -1);
                return s_ddol;
            }
        }

        /// <summary>Host: the builder of a scene (what the engine would load from the scene file).</summary>
        public static void Register(string name, Action build)
        {
            if (!s_builders.ContainsKey(name)) s_buildOrder.Add(name);
            s_builders[name] = build;
        }

        public static bool IsRegistered(string name) => name != null && s_builders.ContainsKey(name);

        static Scene NewScene(string name, int buildIndex)
        {
            var d = new SceneData { handle = s_nextHandle++, name = name, buildIndex = buildIndex, loaded = true };
            s_scenes[d.handle] = d;
            return new Scene(d.handle);
        }

        public static int sceneCount => s_scenes.Values.Count(s => s.loaded && s.buildIndex >= 0);
        public static Scene GetActiveScene()
        {
            // When no scene is active, this stub creates and activates an empty "Untitled" scene
            // with build index -2. That scene is left out of sceneCount and GetSceneAt.
            if (!s_active.IsValid()) s_active = NewScene("Untitled", -2);
            return s_active;
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return false;
            Scene old = s_active;
            s_active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(s_scenes.Values.LastOrDefault(s => s.loaded && s.name == name)?.handle ?? 0);
        public static Scene GetSceneAt(int index) => new Scene(s_scenes.Values.Where(s => s.loaded && s.buildIndex >= 0).ElementAt(index).handle);
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent == null) go.m_scene = scene;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The build index here is the order in which scenes were registered. An index out of range
        /// throws from the list, unlike Unity, which logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(int index) => LoadScene(s_buildOrder[index], LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!IsRegistered(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            s_pending.Add((sceneName, mode, null));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!IsRegistered(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            s_pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        /// <summary>
        /// The options argument is ignored, so this behaves exactly like the overload without
        /// options.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return null;
            var op = new AsyncOperation();
            s_pendingUnloads.Add((scene, op));
            return op;
        }

        static void Unload(Scene scene)
        {
            foreach (GameObject go in scene.GetRootGameObjects()) Engine.DestroyNow(go);
            scene.Data.loaded = false;
            sceneUnloaded?.Invoke(scene);
            if (s_active == scene)
                s_active = new Scene(s_scenes.Values.LastOrDefault(s => s.loaded && s.buildIndex >= 0)?.handle ?? 0);
        }

        /// <summary>Runs at the end of a frame: pending unloads, then pending loads.</summary>
        internal static void ProcessLoads()
        {
            foreach (var u in s_pendingUnloads.ToList())
            {
                s_pendingUnloads.Remove(u);
                if (u.scene.isLoaded) Unload(u.scene);
                u.op.Complete();
            }
            foreach (var p in s_pending.ToList())
            {
                if (p.op != null)
                {
                    if (p.op.m_framesLeft-- > 0) { p.op.progress = 0.5f; continue; }
                    if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                }
                s_pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_scenes.Values.Where(s => s.loaded && s.buildIndex != -1).ToList())
                    Unload(new Scene(d.handle));
            }
            Scene scene = NewScene(name, s_buildOrder.IndexOf(name));
            Scene previous = s_active;
            Engine.s_buildScene = scene;
            if (mode == LoadSceneMode.Single || !previous.IsValid() || !previous.isLoaded) s_active = scene;
            try { Engine.Build(s_builders[name]); }
            finally { Engine.s_buildScene = default; }
            s_loadTime = Time.time;
            if (s_active == scene) activeSceneChanged?.Invoke(previous, scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void Reset()
        {
            s_scenes.Clear(); s_pending.Clear(); s_pendingUnloads.Clear();
            s_active = default; s_ddol = default;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
