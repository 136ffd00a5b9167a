// Stand-in for Unity's data services: Resources.Load reads Resources/<path>.json beside the game's
// assembly, JsonUtility follows Unity's field rules (done by Newtonsoft.Json), PlayerPrefs is a JSON
// file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Func<GameObject>> s_prefabs = new Dictionary<string, Func<GameObject>>();

        /// <summary>The folder that holds the JSON assets (copied from src/Resources next to the game's assembly).</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host: what the prefab at this path holds (which components sit together, which children).</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) => s_prefabs[path] = build;

        public static string ReadText(string path)
        {
            string file = Path.Combine(Root, path + ".json");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (s_cache.TryGetValue((path, type), out Object cached) && Object.Alive(cached)) return cached;
            string json = ReadText(path);
            Object result = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (json == null) return null;
                var so = (ScriptableObject)Engine.New(type);
                so.name = Path.GetFileName(path);
                Engine.Register(so);
                s_cache[(path, type)] = so;
                Engine.FillDefaults(so, null);
                JsonUtility.FromJsonOverwrite(json, so);
                Engine.CallMessage(so, "Awake");
                Engine.CallMessage(so, "OnEnable");
                return so;
            }
            // Without a registered prefab builder, a GameObject path gives null and a component
            // path gives a new prefab that holds only that component, filled from the JSON, unlike
            // Unity, which loads the prefab as it was authored.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                GameObject prefab;
                if (s_prefabs.TryGetValue(path, out var build)) prefab = build();
                else if (type == typeof(GameObject) || type.IsAbstract) return null;
                else prefab = Engine.BuildPrefab(Path.GetFileName(path), go => go.AddComponent(type));
                if (json != null && type != typeof(GameObject)) JsonUtility.FromJsonOverwrite(json, prefab.GetComponent(type));
                result = type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            else if (!type.IsAbstract && type != typeof(Object))
            {
                if (json == null) return null;
                result = (Object)Engine.New(type);
                result.name = Path.GetFileName(path);
                Engine.Register(result);
                JsonConvert.PopulateObject(json, result, new JsonSerializerSettings { ContractResolver = new PropertyResolver() });
            }
            if (result != null) s_cache[(path, type)] = result;
            return result;
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (var key in s_cache.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) s_cache.Remove(key);
        }
        internal static void Reset() => s_cache.Clear();

        /// <summary>Placeholder assets (clips, sprites) take their settable properties from their JSON.</summary>
        class PropertyResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                JsonProperty p = base.CreateProperty(member, ms);
                if (member is PropertyInfo pi && pi.GetSetMethod(true) != null) p.Writable = true;
                return p;
            }
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new ObjectReferenceConverter() },
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Formatting f = prettyPrint ? Formatting.Indented : Formatting.None;
            if (!(obj is Object)) return JsonConvert.SerializeObject(obj, f, s_settings);
            // A component or asset writes its own fields; only references inside it become ids.
            var serializer = JsonSerializer.Create(s_settings);
            var root = new JObject();
            foreach (FieldInfo field in Engine.SerializedFields(obj.GetType()))
            {
                object v = field.GetValue(obj);
                root[field.Name] = v == null ? JValue.CreateNull() : JToken.FromObject(v, serializer);
            }
            return root.ToString(f);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Engine.New(type);
            JsonConvert.PopulateObject(json, target, s_settings);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        /// <summary>Unity's rule: serialized fields only, never properties.</summary>
        class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                JsonProperty p = base.CreateProperty(member, ms);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    c.DefaultCreator = () => Engine.New(objectType);
                return c;
            }
        }

        /// <summary>Asset references: Unity writes an instance id; a string in our asset JSON names a Resources path.</summary>
        class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override bool CanRead => true;

            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type != JTokenType.String) return existing;
                Object found = Resources.Load((string)token, t);
                if (found != null || !IsArt(t)) return found;
                // Missing art (a sprite, texture, material or font) is a blank placeholder named after its path.
                var blank = (Object)Engine.New(t);
                blank.name = (string)token;
                Engine.Register(blank);
                return blank;
            }

            static bool IsArt(Type t) => typeof(Sprite).IsAssignableFrom(t) || typeof(Texture).IsAssignableFrom(t) || typeof(Material).IsAssignableFrom(t)
                || typeof(Font).IsAssignableFrom(t) || typeof(TMPro.TMP_FontAsset).IsAssignableFrom(t);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && Object.Alive(o) ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> s_values;
        static string s_file;

        static Dictionary<string, JToken> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (s_values == null || s_file != file)
                {
                    s_file = file;
                    s_values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(file)) : new Dictionary<string, JToken>();
                }
                return s_values;
            }
        }

        internal static void Reset() => s_values = null;

        /// <summary>
        /// Every set rewrites the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void Set(string key, JToken value) { Values[key] = value; Save(); }
        /// <summary>
        /// Storage is a JSON file in the data folder, not the per-platform store Unity uses, such
        /// as the registry on Windows.
        /// </summary>
        public static void Save() => File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonConvert.SerializeObject(Values, Formatting.Indented));
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out JToken v) && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? (float)v : defaultValue;
    }
}
