// Stand-in for Rewired: players (ids and the system player) whose actions, by id or by name
// (RewiredConsts), are pressed for one frame or held as axes by the host; the keyboard and mouse
// belong to the system player; input-event delegates; joysticks that a test or the host plugs in;
// PlayerMouse, a pointer moved and clicked by a player's actions, and the Rewired input module that
// sends its clicks to the UI under it and moves, submits and cancels the UI selection with its named actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired
{
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI, PreUpdate }
    public enum InputActionEventType
    {
        Update, ButtonJustPressed, ButtonPressed, ButtonJustReleased, ButtonUnpressed, ButtonJustSinglePressed, ButtonSinglePressed,
        ButtonJustDoublePressed, ButtonDoublePressed, AxisActive, AxisInactive, AxisActiveOrJustInactive, AxisRawActive, AxisRawInactive, ButtonRepeating
    }
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Controller
    {
        public int id { get; internal set; }
        public string name { get; set; } = "";
        public string hardwareName { get; set; } = "";
        public ControllerType type { get; internal set; }
        public bool enabled { get; set; } = true;
    }

    public sealed class Joystick : Controller
    {
        public Joystick() { type = ControllerType.Joystick; }
    }

    public sealed class Keyboard : Controller { public Keyboard() { type = ControllerType.Keyboard; } }
    public sealed class Mouse : Controller { public Mouse() { type = ControllerType.Mouse; } }

    public class ControllerAssignmentChangedEventArgs : EventArgs
    {
        public Player player { get; internal set; }
        public Controller controller { get; internal set; }
        public bool state { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; internal set; }
        public int controllerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public Controller controller { get; internal set; }
    }

    public struct InputActionEventData
    {
        public Player player { get; internal set; }
        public int playerId => player?.id ?? -1;
        public int actionId { get; internal set; }
        public InputActionEventType eventType { get; internal set; }
    }

    /// <summary>Rewired's input manager component (the scene object that makes ReInput ready).</summary>
    public class InputManager : MonoBehaviour { }

    public sealed class Player
    {
        internal readonly HashSet<int> m_down = new HashSet<int>(), m_held = new HashSet<int>(), m_up = new HashSet<int>();
        internal readonly Dictionary<int, float> m_axes = new Dictionary<int, float>();
        internal readonly List<(Action<InputActionEventData> cb, InputActionEventType type, int action)> m_delegates = new List<(Action<InputActionEventData>, InputActionEventType, int)>();

        public int id { get; }
        public string name { get; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        internal Player(int id, string name) { this.id = id; this.name = name; controllers = new ControllerHelper(this); }

        public bool GetButton(int actionId) => m_held.Contains(actionId);
        public bool GetButtonDown(int actionId) => m_down.Contains(actionId);
        public bool GetButtonUp(int actionId) => m_up.Contains(actionId);
        /// <summary>True when pressed (the host's presses are single presses, so no repeats follow).</summary>
        public bool GetButtonRepeating(int actionId) => m_down.Contains(actionId);
        public float GetAxis(int actionId) => m_axes.TryGetValue(actionId, out float v) ? v : (m_held.Contains(actionId) ? 1f : 0f);

        /// <summary>
        /// The update loop argument is ignored, and every delegate runs from BeginFrame on
        /// Engine.OnBeforeUpdate. Rewired calls a delegate in the update loop it was added for.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType) => m_delegates.Add((callback, eventType, -1));

        internal void Fire(InputActionEventType type, int action)
        {
            foreach (var d in m_delegates.ToList())
                if (d.type == type && (d.action < 0 || d.action == action))
                {
                    try { d.cb(new InputActionEventData { player = this, actionId = action, eventType = type }); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        public sealed class ControllerHelper
        {
            readonly Player m_player;
            internal readonly List<Controller> m_controllers = new List<Controller>();
            internal ControllerHelper(Player p) { m_player = p; maps = new MapHelper(); }
            public MapHelper maps { get; }
            public int joystickCount => m_controllers.Count(c => c.type == ControllerType.Joystick);
            public IList<Joystick> Joysticks => m_controllers.OfType<Joystick>().ToList();
            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            /// <summary>
            /// Gives the controller that was added last, or null when there is none. Rewired gives
            /// the controller that last produced input.
            /// </summary>
            public Controller GetLastActiveController() => m_controllers.LastOrDefault();
            /// <summary>
            /// removeFromOtherPlayers is ignored, so one controller can sit in several players'
            /// lists. Rewired takes the controller away from the other players when that argument
            /// is true.
            /// </summary>
            public void AddController(Controller c, bool removeFromOtherPlayers) { if (!m_controllers.Contains(c)) m_controllers.Add(c); }
            public IEnumerable<Controller> Controllers => m_controllers.ToList();
            public void RemoveController(Controller c) => m_controllers.Remove(c);
            public bool ContainsController(Controller c) => m_controllers.Contains(c);
            public event Action<ControllerAssignmentChangedEventArgs> ControllerAddedEvent;
            public event Action<ControllerAssignmentChangedEventArgs> ControllerRemovedEvent;
            internal void Raise(ControllerAssignmentChangedEventArgs args) => (args.state ? ControllerAddedEvent : ControllerRemovedEvent)?.Invoke(args);

            public sealed class MapHelper
            {
                readonly Dictionary<int, bool> m_enabled = new Dictionary<int, bool>();
                /// <summary>
                /// The state is only recorded, and no button or axis read in this stub depends on
                /// it. In Rewired, a disabled map stops its actions' input. A category name that
                /// RewiredConsts lacks is stored under -1.
                /// </summary>
                public void SetMapsEnabled(bool state, int categoryId) => m_enabled[categoryId] = state;
                public void SetMapsEnabled(bool state, string categoryName) => m_enabled[ReInput.CategoryId(categoryName)] = state;
            }
        }
    }

    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;
        static readonly Dictionary<int, Player> s_players = new Dictionary<int, Player>();
        static readonly List<(int player, int action, float axis)> s_pending = new List<(int, int, float)>();
        static readonly List<(Player p, int action)> s_release = new List<(Player, int)>();
        static readonly Dictionary<(int player, int action), float> s_axes = new Dictionary<(int, int), float>();
        static int s_nextJoystick;
        static Vector3? s_mouse;

        /// <summary>
        /// This is always true, with or without an InputManager in the scene. Rewired reports false
        /// until its input manager has initialized.
        /// </summary>
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerAssignmentChangedEventArgs> ControllerAssignmentChangedEvent;

        static ReInput()
        {
            Engine.OnBeforeUpdate += BeginFrame;
            Engine.ResetHooks += () => { s_players.Clear(); s_pending.Clear(); s_release.Clear(); s_axes.Clear(); s_mouse = null; ControllerConnectedEvent = null; ControllerDisconnectedEvent = null; ControllerAssignmentChangedEvent = null; ControllerPreDisconnectEvent = null; };
        }

        internal static Player Get(int id)
        {
            if (!s_players.TryGetValue(id, out Player p))
            {
                p = new Player(id, id == SystemPlayerId ? "System" : "Player" + id);
                s_players[id] = p;
            }
            return p;
        }

        static Type ConstType(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("RewiredConsts." + name)).FirstOrDefault(t => t != null);
        static int Const(string type, string name)
        {
            FieldInfo f = ConstType(type)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return f != null ? (int)f.GetRawConstantValue() : -1;
        }
        internal static int ActionId(string name) => int.TryParse(name, out int id) ? id : Const("Action", name);
        internal static int CategoryId(string name) => Const("Category", name);

        /// <summary>Host: the player's action (by id) is pressed next frame and released the frame after.</summary>
        public static void Press(int playerId, int actionId, float axis = 1f) => s_pending.Add((playerId, actionId, axis));
        /// <summary>Host: as Press, by the action's name in RewiredConsts.Action.</summary>
        public static bool Press(int playerId, string actionName, float axis = 1f)
        {
            int id = ActionId(actionName);
            if (id < 0) return false;
            Press(playerId, id, axis);
            return true;
        }

        /// <summary>Host: the player's axis action (a stick) holds this value from next frame until set back to 0.</summary>
        public static void SetAxis(int playerId, int actionId, float value) => s_axes[(playerId, actionId)] = value;

        /// <summary>Host or test: a joystick with this hardware name connects and is given to the player.</summary>
        public static Joystick PlugJoystick(int playerId, string hardwareName)
        {
            var j = new Joystick { id = s_nextJoystick++, name = hardwareName, hardwareName = hardwareName };
            Player p = Get(playerId);
            p.controllers.AddController(j, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = hardwareName, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
            var assigned = new ControllerAssignmentChangedEventArgs { player = p, controller = j, state = true };
            ControllerAssignmentChangedEvent?.Invoke(assigned);
            p.controllers.Raise(assigned);
            return j;
        }

        public static void UnplugJoystick(Joystick j)
        {
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs { name = j.name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
            foreach (Player p in s_players.Values)
                if (p.controllers.ContainsController(j))
                {
                    p.controllers.RemoveController(j);
                    var removed = new ControllerAssignmentChangedEventArgs { player = p, controller = j, state = false };
                    ControllerAssignmentChangedEvent?.Invoke(removed);
                    p.controllers.Raise(removed);
                }
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = j.name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
        }

        static void BeginFrame()
        {
            foreach (Player p in s_players.Values) { p.m_down.Clear(); p.m_up.Clear(); }
            foreach (var r in s_release) { r.p.m_held.Remove(r.action); r.p.m_up.Add(r.action); r.p.m_axes.Remove(r.action); r.p.Fire(InputActionEventType.ButtonJustReleased, r.action); }
            s_release.Clear();
            var pending = s_pending.ToList();
            s_pending.Clear();
            foreach (var (pid, action, axis) in pending)
            {
                Player p = Get(pid);
                p.m_down.Add(action);
                p.m_held.Add(action);
                if (axis != 1f) p.m_axes[action] = axis;
                s_release.Add((p, action));
            }
            foreach (var (pid, action, _) in pending)
            {
                Player p = Get(pid);
                p.Fire(InputActionEventType.ButtonJustPressed, action);
                p.Fire(InputActionEventType.AxisActiveOrJustInactive, action);
                p.Fire(InputActionEventType.ButtonPressed, action);
            }
            foreach (var axis in s_axes.ToList())
            {
                Player p = Get(axis.Key.player);
                if (axis.Value == 0f) { p.m_axes.Remove(axis.Key.action); p.m_held.Remove(axis.Key.action); s_axes.Remove(axis.Key); }
                else { p.m_axes[axis.Key.action] = axis.Value; p.m_held.Add(axis.Key.action); }
                p.Fire(InputActionEventType.AxisActiveOrJustInactive, axis.Key.action);
            }
            // The keyboard and mouse belong to the system player: a key or mouse button pressed this
            // frame is its input, and a mouse that moved since last frame moves its axes.
            if (Input.anyKeyDown) Get(SystemPlayerId).Fire(InputActionEventType.ButtonJustPressed, -1);
            // Keyboard and mouse events reach only the delegates added for all actions, and they
            // carry actionId -1 because no maps turn keys or mouse motion into actions here.
            // Rewired reports each mapped action under its own id.
            if (s_mouse.HasValue && s_mouse != Input.mousePosition) Get(SystemPlayerId).Fire(InputActionEventType.AxisActiveOrJustInactive, -1);
            s_mouse = Input.mousePosition;
        }

        public sealed class PlayerHelper
        {
            /// <summary>
            /// Any id gives a player, made on first request and kept until Engine.ResetHooks runs.
            /// Rewired only has the players set up in its input manager.
            /// </summary>
            public Player GetPlayer(int playerId) => Get(playerId);
            /// <summary>
            /// A name other than "System" or "Player" followed by a number falls back to player 0
            /// here, so a misspelt name still returns a player. For example, "Player2" gives player
            /// 2 and "Guest" gives player 0.
            /// </summary>
            public Player GetPlayer(string name) => name == "System" ? Get(SystemPlayerId) : Get(int.TryParse(name.Replace("Player", ""), out int i) ? i : 0);
            public Player GetSystemPlayer() => Get(SystemPlayerId);
            public Player SystemPlayer => Get(SystemPlayerId);
        }

        public sealed class ControllerHelper
        {
            public int joystickCount => s_players.Values.Sum(p => p.controllers.joystickCount);
            public IList<Joystick> Joysticks => s_players.Values.SelectMany(p => p.controllers.Joysticks).ToList();
            public Controller GetLastActiveController() => s_players.Values.SelectMany(p => p.controllers.Controllers).LastOrDefault();
            public Controller GetLastActiveController(ControllerType type) => s_players.Values.SelectMany(p => p.controllers.Controllers).LastOrDefault(c => c.type == type);
        }
    }
}

namespace Rewired.Components
{
    /// <summary>
    /// A virtual mouse driven by a player's actions: its axis actions move it (pointerSpeed × 1000
    /// pixels a second at full tilt) and its button actions press its left (2) and right (3)
    /// buttons, which the input modules that hold it as a source send to the UI under it.
    /// </summary>
    public class PlayerMouse : MonoBehaviour
    {
        [Serializable] public class ScreenPositionChangedEvent : UnityEngine.Events.UnityEvent<Vector2> { }
        [Serializable] public class ButtonStateChangedEvent : UnityEngine.Events.UnityEvent<int, bool> { }
        /// <summary>Which of the player's actions drives one of the pointer's axes or buttons.</summary>
        [Serializable] public class Element { public int actionId = -1; }

        Vector2 m_position = new Vector2(Screen.width / 2f, Screen.height / 2f);
        public int playerId { get; set; }
        public float pointerSpeed { get; set; } = 1f;
        public Element xAxis = new Element(), yAxis = new Element(), leftButton = new Element(), rightButton = new Element();
        public ScreenPositionChangedEvent onScreenPositionChanged = new ScreenPositionChangedEvent();
        public ButtonStateChangedEvent onButtonStateChanged = new ButtonStateChangedEvent();
        public Vector2 screenPosition
        {
            get => m_position;
            set
            {
                m_position = new Vector2(Mathf.Clamp(value.x, 0, Screen.width), Mathf.Clamp(value.y, 0, Screen.height));
                onScreenPositionChanged.Invoke(m_position);
            }
        }

        void Update()
        {
            Player player = ReInput.players.GetPlayer(playerId);
            var move = new Vector2(player.GetAxis(xAxis.actionId), player.GetAxis(yAxis.actionId));
            if (move != Vector2.zero) screenPosition += move * pointerSpeed * 1000f * Time.unscaledDeltaTime;
            foreach (var (element, id) in new[] { (leftButton, 2), (rightButton, 3) })
            {
                bool down = player.GetButtonDown(element.actionId);
                if (!down && !player.GetButtonUp(element.actionId)) continue;
                onButtonStateChanged.Invoke(id, down);
                // Only the left button reaches the input modules; the right button only raises
                // onButtonStateChanged. Unity's standalone module also sends right and middle
                // presses to the UI.
                if (id == 2)
                    foreach (var module in UnityEngine.Object.FindObjectsOfType<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>())
                        if (module.MouseInputSources.Contains(this)) module.Press(this, down);
            }
        }
    }
}

namespace Rewired.Integration.UnityUI
{
    /// <summary>Rewired's input module: the mouse sources it reads pointers from, and the actions that navigate the UI.</summary>
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        readonly List<Rewired.Components.PlayerMouse> m_sources = new List<Rewired.Components.PlayerMouse>();
        public IList<Rewired.Components.PlayerMouse> MouseInputSources => m_sources;
        public string horizontalAxis { get; set; } = "UIHorizontal";
        public string verticalAxis { get; set; } = "UIVertical";
        public string submitButton { get; set; } = "UISubmit";
        public string cancelButton { get; set; } = "UICancel";
        public void AddMouseInputSource(Rewired.Components.PlayerMouse source) { if (source != null && !m_sources.Contains(source)) m_sources.Add(source); }
        public void RemoveMouseInputSource(Rewired.Components.PlayerMouse source) => m_sources.Remove(source);

        /// <summary>
        /// UI navigation, as Unity's module does with its axes and buttons, from the actions of player 0
        /// that the names give (empty names, none): the vertical action moves the selection to the
        /// previous (up) or next (down) selectable beside it, submit and cancel go to the selected object.
        /// </summary>
        void Update()
        {
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy) return;
            // Only player 0 drives navigation here, and horizontalAxis is never read. Rewired's
            // module reads the players it is set to use and navigates in both directions.
            Player player = ReInput.players.GetPlayer(0);
            bool Down(string action) => action.Length > 0 && player.GetButtonDown(ReInput.ActionId(action));
            float vertical = Down(verticalAxis) ? player.GetAxis(ReInput.ActionId(verticalAxis)) : 0f;
            if (vertical != 0f)
            {
                // The next selectable is found by sibling order under the selected object's
                // parent, and only on the frame the action is pressed. Unity's navigation follows
                // each Selectable's navigation settings and repeats while the axis is held. For
                // example, with siblings A, B and C and B selected, up selects A and down selects
                // C; at either end nothing changes.
                var items = selected.transform.parent.Cast<Transform>().Select(t => t.GetComponent<UnityEngine.UI.Selectable>())
                    .Where(i => i != null && i.IsActive() && i.IsInteractable()).ToList();
                int next = items.FindIndex(i => i.gameObject == selected) + (vertical > 0f ? -1 : 1);
                if (next >= 0 && next < items.Count) items[next].Select();
            }
            else if (Down(submitButton))
                ExecuteEvents.ExecuteHierarchy(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            else if (Down(cancelButton))
                ExecuteEvents.ExecuteHierarchy(selected, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
        }

        GameObject m_pressed;

        /// <summary>The source's left button goes down or up on the UI object under it (a click when it comes up where it went down).</summary>
        internal void Press(Rewired.Components.PlayerMouse source, bool down)
        {
            // Only pointer down, up and click are sent, raycast once on press and once on release;
            // no enter, exit, drag or scroll events follow, although Unity's pointer handling
            // sends them.
            var data = new PointerEventData(EventSystem.current) { position = source.screenPosition, button = PointerEventData.InputButton.Left };
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, hits);
            GameObject target = hits.Count > 0 ? hits[0].gameObject : null;
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default;
            if (down)
            {
                m_pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                return;
            }
            ExecuteEvents.Execute(m_pressed, data, ExecuteEvents.pointerUpHandler);
            if (m_pressed != null && m_pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target)) ExecuteEvents.Execute(m_pressed, data, ExecuteEvents.pointerClickHandler);
            m_pressed = null;
        }
    }
}

namespace Rewired.UI.ControlMapper
{
    /// <summary>Rewired's remapping UI (the game only imports its namespace).</summary>
    public class ControlMapper : MonoBehaviour { }
}

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute { public string categoryName; public string friendlyName; }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute { public string friendlyName; }
}

namespace Rewired
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : PropertyAttribute { public ActionIdPropertyAttribute(Type type) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdPropertyAttribute : PropertyAttribute { public PlayerIdPropertyAttribute(Type type) { } }
}
