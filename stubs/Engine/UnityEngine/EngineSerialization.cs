// Stand-in for what Unity's scene and prefab loader gives serialized fields (DESIGN.md "Serialized
// defaults"), and for Instantiate's deep copy with references re-pointed into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Abstract field types and the concrete component the loader puts there.</summary>
        public static readonly Dictionary<Type, Type> AbstractMap = new Dictionary<Type, Type>
        {
            [typeof(TMPro.TMP_Text)] = typeof(TMPro.TextMeshProUGUI),
            [typeof(UI.Graphic)] = typeof(UI.Image),
            [typeof(UI.MaskableGraphic)] = typeof(UI.Image),
            [typeof(UI.Selectable)] = typeof(UI.Button),
            [typeof(Collider2D)] = typeof(BoxCollider2D),
            [typeof(Renderer)] = typeof(SpriteRenderer),
            [typeof(EventSystems.BaseRaycaster)] = typeof(UI.GraphicRaycaster),
            [typeof(EventSystems.UIBehaviour)] = typeof(UI.Image),
        };

        static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Unity's own nesting limit for serialized plain classes is 10 levels. This stub stops
        /// filling at 7.
        /// </summary>
        const int MaxDepth = 7;

        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        internal static Type MapAbstract(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface) return t;
            return AbstractMap.TryGetValue(t, out Type c) ? c : null;
        }

        /// <summary>Unity's rule: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            if (s_serializedFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.Attributes.HasFlag(FieldAttributes.NotSerialized)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            return s_serializedFields[type] = list.ToArray();
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable || (t.IsValueType && IsEngineType(t));
        }

        // ------------------------------------------------------------------ defaults

        /// <summary>Fills a component's or asset's serialized fields left null, as Unity's loader would.</summary>
        public static void FillDefaults(object target, GameObject owner) => FillFields(target, owner, 0, target as Component);

        static void FillFields(object target, GameObject owner, int depth, Component self)
        {
            if (target == null || depth > MaxDepth || IsEngineType(target.GetType())) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object v = f.GetValue(target);
                object nv = FillValue(f.FieldType, v, f.Name, owner, depth, self);
                if (!ReferenceEquals(v, nv) || f.FieldType.IsValueType) f.SetValue(target, nv);
            }
        }

        static object FillValue(Type t, object v, string name, GameObject owner, int depth, Component self)
        {
            if (t == typeof(string)) return v ?? "";
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                var arr = (Array)v ?? Array.CreateInstance(e, 0);
                if (IsDataType(e))
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(FillValue(e, arr.GetValue(i), name, owner, depth + 1, self), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = t.GetGenericArguments()[0];
                var list = (IList)v ?? (IList)Activator.CreateInstance(t);
                if (IsDataType(e))
                    for (int i = 0; i < list.Count; i++) list[i] = FillValue(e, list[i], name, owner, depth + 1, self);
                return list;
            }
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return v ?? New(t);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (v != null) return v;
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                    return t.IsAbstract ? null : (Resources.Load(t.Name, t) ?? ScriptableObject.CreateInstance(t));
                if (t == typeof(GameObject))
                    return owner == null ? null : NewChild(name, owner).gameObject;
                if (typeof(Component).IsAssignableFrom(t))
                    return owner == null ? null : FindOrCreateComponent(t, name, owner, self);
                if (t.IsAbstract || t == typeof(Object)) return null;
                // Other unassigned Object references also stay null in Unity. This stub creates a
                // blank, registered instance named after the field.
                var blank = (Object)New(t);
                blank.name = name;
                Register(blank);
                return blank;
            }
            if (!IsDataType(t) || depth >= MaxDepth) return v;
            if (t.IsValueType)
            {
                object boxed = v ?? Activator.CreateInstance(t);
                FillFields(boxed, owner, depth + 1, self);
                return boxed;
            }
            if (v == null)
            {
                if (t.IsAbstract || t.IsGenericTypeDefinition) return null;
                v = New(t);
            }
            FillFields(v, owner, depth + 1, self);
            return v;
        }

        static bool IsDataType(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
            && (t.Namespace == null || !t.Namespace.StartsWith("System")) && t.IsSerializable;

        static bool IsPrefabName(string name) => name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);

        static Transform NewChild(string name, GameObject owner)
        {
            if (IsPrefabName(name))
            {
                bool was = s_buildingPrefab;
                s_buildingPrefab = true;
                try { return new GameObject(name).transform; }
                finally { s_buildingPrefab = was; }
            }
            // A child the scene already holds under the field's name is that child.
            Transform existing = owner.transform.m_children.FirstOrDefault(c => c.name == name);
            if (existing != null) return existing;
            var go = new GameObject(name);
            go.m_prefab = false;
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }

        static Component FindOrCreateComponent(Type t, string name, GameObject owner, Component self)
        {
            Type concrete = MapAbstract(t);
            if (concrete == null || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (typeof(Transform).IsAssignableFrom(t)) return NewChild(name, owner);
            if (!IsPrefabName(name))
            {
                // A child the scene holds under the field's name is that field's object.
                Transform named = owner.transform.m_children.FirstOrDefault(ch => ch.name == name);
                Component own = named != null ? named.gameObject.GetComponent(t) : null;
                if (own != null) return own;
                for (Transform tr = owner.transform; tr != null; tr = tr.parent)
                    foreach (Component c in tr.gameObject.m_components)
                        if (c != self && Object.Alive(c) && t.IsInstanceOfType(c)) return c;
                if (!IsEngineType(t))
                {
                    IEnumerable<GameObject> scope = owner.IsPrefab ? Subtree(owner.transform.root.gameObject)
                        : s_gameObjects.Where(g => Object.Alive(g) && !g.IsPrefab && g.scene == owner.scene);
                    foreach (GameObject g in scope.ToList())
                        foreach (Component c in g.m_components)
                            if (c != self && Object.Alive(c) && t.IsInstanceOfType(c)) return c;
                }
            }
            Transform child = NewChild(name, owner);
            return child.gameObject.GetComponent(concrete) ?? AddComponent(child.gameObject, concrete);
        }

        // ------------------------------------------------------------------ instantiate

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)New(so.GetType());
                var m = new Dictionary<object, object> { [so] = copy };
                CopyFields(so, copy, m, false);
                copy.name = so.name + "(Clone)";
                Register(copy);
                CallMessage(copy, "Awake");
                CallMessage(copy, "OnEnable");
                return copy;
            }
            GameObject srcRoot = (original as GameObject) ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject root = CloneTree(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, !IsEngineTypeOnly(src.GetType()));
            foreach (GameObject g in Subtree(root)) { g.m_prefab = false; g.m_scene = SceneForNewObject; }
            if (parent != null)
            {
                root.transform.m_parent = parent;
                parent.m_children.Add(root.transform);
                // With worldPositionStays true, Unity keeps world rotation and scale as well as
                // position. This stub carries over only the position and keeps the copied local
                // rotation and scale.
                if (worldPositionStays) root.transform.position = srcRoot.transform.position;
            }
            // Inside a scene build the copy is part of the scene: it wakes with the rest of it.
            if (s_buildDepth > 0) s_buildPending.AddRange(map.Values.OfType<Component>().Where(c => !(c is Transform)));
            else if (root.activeInHierarchy) ActivateTree(root);
            return (Object)map[original];
        }

        static bool IsEngineTypeOnly(Type t) => IsEngineType(t);

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            bool was = s_buildingPrefab;
            s_buildingPrefab = true;
            GameObject go;
            try { go = new GameObject(src.name); }
            finally { s_buildingPrefab = was; }
            map[src] = go;
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)go.transform;
            map[st] = dt;
            dt.m_localPosition = st.m_localPosition; dt.m_localRotation = st.m_localRotation; dt.m_localScale = st.m_localScale;
            dt.anchorMin = st.anchorMin; dt.anchorMax = st.anchorMax; dt.pivot = st.pivot; dt.sizeDelta = st.sizeDelta;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var nc = (Component)New(c.GetType());
                nc.m_gameObject = go;
                go.m_components.Add(nc);
                Register(nc);
                s_components.Add(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
            }
            foreach (Transform child in src.transform.m_children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_parent = dt;
                dt.m_children.Add(cc.transform);
            }
            return go;
        }

        static readonly HashSet<Type> s_coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };

        /// <summary>Game types copy their serialized fields; stand-in components copy all their own state.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool serializedOnly)
        {
            for (Type t = src.GetType(); t != null && !s_coreTypes.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    if (f.IsLiteral) continue;
                    if (!engine && (f.IsInitOnly || f.Attributes.HasFlag(FieldAttributes.NotSerialized) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || !IsSerializableType(f.FieldType))) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map));
                }
            }
        }

        public static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) return v;
            // Unity copies plain serializable class values inline, so two fields sharing one
            // instance get separate copies in the clone, and a null one becomes a new instance.
            // Here the map keeps such instances shared, and null stays null.
            if (map.TryGetValue(v, out object done) && !t.IsValueType) return done;
            if (v is Events.UnityEventBase ev) { var ne = ev.CloneFor(map); map[v] = ne; return ne; }
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in src) nl.Add(CloneValue(e, map));
                return nl;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (t.IsValueType)
            {
                object boxed = v;
                bool changed = false;
                foreach (FieldInfo f in AllFields(t))
                {
                    object fv = f.GetValue(boxed);
                    object nv = CloneValue(fv, map);
                    if (!ReferenceEquals(fv, nv)) { if (!changed) { boxed = RuntimeCopy(v); changed = true; } f.SetValue(boxed, nv); }
                }
                return boxed;
            }
            object copy = New(t);
            map[v] = copy;
            // Unity copies only the serialized fields of nested plain classes. This stub copies
            // every instance field, including private and non-serialized ones.
            foreach (FieldInfo f in AllFields(t)) if (!f.IsLiteral) f.SetValue(copy, CloneValue(f.GetValue(v), map));
            return copy;
        }

        static object RuntimeCopy(object boxedStruct) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(boxedStruct, null);

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllInstance)) yield return f;
        }
    }
}
