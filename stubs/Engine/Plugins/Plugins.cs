// Stand-ins for the smaller plug-ins: Sirenix.OdinInspector (inspector attributes and dropdown
// lists), Plawius (controller-glyph font settings), ObjectPool (spawn and recycle of instances) and
// LetterBoxer (the camera letterbox), plus the namespaces the game imports without using a type.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID { get; }
        protected PropertyGroupAttribute(string groupId) { GroupID = groupId; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        /// <summary>
        /// Both constructors keep only the group name and drop the order argument, and the second
        /// form also drops expanded; Odin's attribute keeps these values in its Order and Expanded
        /// members.
        /// </summary>
        public FoldoutGroupAttribute(string groupName, float order = 0) : base(groupName) { }
        public FoldoutGroupAttribute(string groupName, bool expanded, float order = 0) : base(groupName) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class BoxGroupAttribute : PropertyGroupAttribute
    {
        /// <summary>
        /// Only the group name is kept here; showLabel, centerLabel and order are dropped, while
        /// Odin's attribute keeps them as ShowLabel, CenterLabel and Order.
        /// </summary>
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0) : base(group) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter { get; }
        public ValueDropdownAttribute(string valuesGetter) { ValuesGetter = valuesGetter; }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
        public void Add(T value) => Add(new ValueDropdownItem<T>(value?.ToString(), value));
    }
}

namespace Plawius
{
    /// <summary>The controller-glyph settings: which glyph font asset is active.</summary>
    public class ControllerIcons : ScriptableObject
    {
        [SerializeField] TMP_FontAsset m_activeFont;
        public TMP_FontAsset GetActiveFont() => m_activeFont;
        public void SetActiveFont(TMP_FontAsset font) => m_activeFont = font;
    }
}

/// <summary>Pools instances of a prefab: spawned ones are active and tracked, recycled ones wait inactive.</summary>
public sealed class ObjectPool : MonoBehaviour
{
    static readonly Dictionary<GameObject, List<GameObject>> s_pooled = new Dictionary<GameObject, List<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> s_spawned = new Dictionary<GameObject, GameObject>();

    static ObjectPool() { Engine.ResetHooks += () => { s_pooled.Clear(); s_spawned.Clear(); }; }

    public static void CreatePool<T>(T prefab, int initialPoolSize) where T : Component => CreatePool(prefab.gameObject, initialPoolSize);
    public static void CreatePool(GameObject prefab, int initialPoolSize)
    {
        if (prefab == null || s_pooled.ContainsKey(prefab)) return;
        var list = new List<GameObject>();
        s_pooled[prefab] = list;
        for (int i = 0; i < initialPoolSize; i++)
        {
            GameObject o = Instantiate(prefab);
            o.SetActive(false);
            list.Add(o);
        }
    }

    public static T Spawn<T>(T prefab, Transform parent = null) where T : Component => Spawn(prefab.gameObject, parent).GetComponent<T>();
    public static GameObject Spawn(GameObject prefab, Transform parent = null)
    {
        if (!s_pooled.TryGetValue(prefab, out List<GameObject> list)) { GameObject plain = Instantiate(prefab, parent); return plain; }
        list.RemoveAll(o => o == null);
        GameObject obj = list.Count > 0 ? list[list.Count - 1] : null;
        if (obj != null) list.RemoveAt(list.Count - 1);
        else obj = Instantiate(prefab);
        if (parent != null) obj.transform.SetParent(parent, false);
        s_spawned[obj] = prefab;
        obj.SetActive(true);
        return obj;
    }

    public static bool IsSpawned(GameObject obj) => obj != null && s_spawned.ContainsKey(obj);

    public static void Recycle(GameObject obj)
    {
        if (obj != null && s_spawned.TryGetValue(obj, out GameObject prefab))
        {
            s_spawned.Remove(obj);
            obj.SetActive(false);
            s_pooled[prefab].Add(obj);
        }
        else if (obj != null) Destroy(obj);
    }
}

public static class ObjectPoolExtensions
{
    public static T Spawn<T>(this T prefab) where T : Component => ObjectPool.Spawn(prefab);
}

/// <summary>Keeps the camera's viewport at the designed aspect ratio.</summary>
public class LetterBoxer : MonoBehaviour
{
    public enum ReferenceMode { DesignedAspectRatio, OrginalResolution }
    public ReferenceMode referenceMode;
    public float x = 16f;
    public float y = 9f;
    public float width = 1920f;
    public float height = 1080f;

    void Update()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null || y <= 0 || x <= 0) return;
        float target = referenceMode == ReferenceMode.DesignedAspectRatio ? x / y : width / height;
        float screen = (float)Screen.width / Screen.height;
        cam.rect = screen > target ? new Rect((1 - target / screen) / 2, 0, target / screen, 1) : new Rect(0, (1 - screen / target) / 2, 1, screen / target);
    }
}

// The game imports these namespaces and uses none of their types. A referenced assembly only shows a
// namespace that holds a type, so each holds an internal anchor that the game cannot see or clash with.
namespace FightersAPI { internal static class NamespaceAnchor { } }
namespace FightersAPI.Inventory { internal static class NamespaceAnchor { } }
namespace HyperCasual.Core { internal static class NamespaceAnchor { } }
namespace HyperCasual.Gameplay { internal static class NamespaceAnchor { } }
namespace PixelCrushers { internal static class NamespaceAnchor { } }
namespace Stage { internal static class NamespaceAnchor { } }
