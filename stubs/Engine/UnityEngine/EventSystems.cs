// Stand-in for UnityEngine.EventSystems: the handler interfaces, ExecuteEvents, EventTrigger and an
// EventSystem that delivers the pointer and submit events the host asks for (click, enter, exit, drag).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class AbstractEventData
    {
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem es) : base(es) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector2 screenPosition;
        public void Clear() => this = default;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler => (h, d) => h.OnCancel(d);
        public static EventFunction<ISelectHandler> selectHandler => (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler => (h, d) => h.OnDeselect(d);

        /// <summary>Calls the handler on every active, enabled component of the object that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler == null) return null;
            Execute(handler, eventData, functor);
            return handler;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler =>
            go != null && go.activeInHierarchy && go.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual Camera eventCamera => null;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>
        /// Process has an empty body in this stub, whereas in Unity it is abstract and each input
        /// module supplies it; here events arrive only through the host calls below.
        /// </summary>
        public virtual void Process() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_systems.FirstOrDefault(s => s.isActiveAndEnabled) ?? s_systems.FirstOrDefault(s => Object.Alive(s));
            // Unity's setter only moves a system that is already registered to the front, while
            // this one also inserts a system that was never enabled.
            set { if (value != null) { s_systems.Remove(value); s_systems.Insert(0, value); } }
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { if (!s_systems.Contains(this)) s_systems.Add(this); }
        protected override void OnDisable() { s_systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested selection during a select or deselect handler returns silently here,
            // whereas Unity logs an error for it.
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        /// <summary>Whether the pointer is over a UI object (the object the host last moved it onto).</summary>
        public bool IsPointerOverGameObject() => s_hovered != null && s_hovered.activeInHierarchy;
        /// <summary>
        /// The pointerId is ignored, and the result comes from the host-set hover; Unity checks
        /// that pointer's own state through its input module.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in Object.FindObjectsOfType<BaseRaycaster>()) r.Raycast(eventData, raycastResults);
            // Results are ordered only by sortingOrder, then depth, both highest first; Unity's
            // comparer also weighs camera depth, sorting layer, distance and index.
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
        }

        // ---------------------------------------------------------------- host pointer

        static GameObject s_hovered;
        /// <summary>
        /// Queued actions run only in ProcessFrame. The list is copied and cleared first, so an
        /// action queued while the frame runs waits for the next call.
        /// </summary>
        static readonly List<Action> s_queue = new List<Action>();

        static PointerEventData Data(GameObject target)
        {
            var d = new PointerEventData(current) { position = Input.mousePosition, button = PointerEventData.InputButton.Left, pointerId = -1 };
            d.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = d.position };
            d.pointerEnter = s_hovered;
            return d;
        }

        /// <summary>Host: the pointer moves onto the object (exit on the old one, enter on the new) next frame.</summary>
        public static void PointerMove(GameObject target, Vector2? screenPosition = null) => s_queue.Add(() =>
        {
            if (screenPosition.HasValue) Input.mousePosition = screenPosition.Value;
            if (target == s_hovered) return;
            GameObject old = s_hovered;
            s_hovered = target;
            MouseMessages(old, "OnMouseExit");
            for (Transform t = old != null ? old.transform : null; t != null; t = t.parent)
                if (target == null || !target.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, Data(target), ExecuteEvents.pointerExitHandler);
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
                if (old == null || !old.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, Data(target), ExecuteEvents.pointerEnterHandler);
        });

        /// <summary>Unity's mouse messages to a world object with a collider (OnMouseEnter ... OnMouseUpAsButton).</summary>
        static void MouseMessages(GameObject target, params string[] messages)
        {
            if (target == null || target.GetComponent<Collider2D>() == null) return;
            foreach (string m in messages)
                foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
                    if (b.isActiveAndEnabled || m == "OnMouseExit") Engine.CallMessage(b, m);
        }

        /// <summary>Host: a left click on the object next frame (down, up, click to the handlers in its parents).</summary>
        public static void PointerClick(GameObject target) => s_queue.Add(() =>
        {
            MouseMessages(target, "OnMouseEnter", "OnMouseOver", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton");
            PointerEventData d = Data(target);
            GameObject down = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler);
            d.pointerPress = down ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            d.rawPointerPress = target;
            d.eligibleForClick = true;
            d.clickCount = 1;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (click != null && (d.pointerPress == click || down == null)) ExecuteEvents.Execute(click, d, ExecuteEvents.pointerClickHandler);
        });

        /// <summary>Host: the left button goes down on the object next frame (a drag or a later up follows).</summary>
        public static void PointerDown(GameObject target) => s_queue.Add(() =>
        {
            MouseMessages(target, "OnMouseDown");
            ExecuteEvents.ExecuteHierarchy(target, Data(target), ExecuteEvents.pointerDownHandler);
        });

        /// <summary>Host: the left button comes up on the object next frame (no click: it ends a drag).</summary>
        public static void PointerUp(GameObject target) => s_queue.Add(() =>
        {
            MouseMessages(target, "OnMouseUp");
            PointerEventData d = Data(target);
            ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IEndDragHandler>(target), d, ExecuteEvents.endDragHandler);
            // Up goes to the handler above the release object; Unity sends it to the object that
            // received the press.
            ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerUpHandler);
        });

        /// <summary>Host: a drag step of the object (the pointer moved by delta) next frame.</summary>
        public static void PointerDrag(GameObject target, Vector2 delta) => s_queue.Add(() =>
        {
            MouseMessages(target, "OnMouseDrag");
            PointerEventData d = Data(target);
            d.dragging = true;
            d.delta = delta;
            ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IDragHandler>(target), d, ExecuteEvents.dragHandler);
        });

        /// <summary>Host: a submit on the object next frame.</summary>
        public static void Submit(GameObject target) => s_queue.Add(() => ExecuteEvents.ExecuteHierarchy(target, new BaseEventData(current), ExecuteEvents.submitHandler));

        internal static void ProcessFrame()
        {
            var q = s_queue.ToList();
            s_queue.Clear();
            foreach (Action a in q) a();
        }

        internal static void ResetAll() { s_systems.Clear(); s_hovered = null; s_queue.Clear(); }
        static EventSystem() { Engine.ResetHooks += ResetAll; }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

    /// <summary>
    /// Only six handler interfaces are implemented, so entries for Drag, Drop, Scroll, Select,
    /// Cancel and the other IDs never fire here, unlike Unity's EventTrigger, which handles them
    /// all.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToList()) if (e.eventID == id) e.callback?.Invoke(data);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Run(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Run(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Run(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Run(EventTriggerType.PointerClick, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Run(EventTriggerType.Submit, eventData);
    }
}
