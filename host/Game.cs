/*
 * Drives the game from text commands with no player at the keyboard. Boot must run first: it
 * resets every reassignable static of the game assembly and the engine, points the data folder and
 * the service addresses at Server, builds the persistent objects and loads the main menu. After
 * that, Run feeds script lines one by one to Execute. Execute dispatches on the first word to a
 * helper, which finds objects in the live hierarchy and fakes pointer, key or controller input
 * through Input, EventSystem and ReInput. The helper then steps frames so the game reacts. The
 * open-dropdown field is the only state shared between commands: a dropdown event hooked in Boot
 * fills it and the pick command reads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Grammarian;
using Grammarian.InputSystem;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The engine's part: boots the persistent objects, loads the main menu, runs frames and carries
    /// out the commands of a player (DESIGN.md "The start"). Tests drive the game through this too.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Made absolute once, in the constructor, so a relative folder keeps naming the same place
        /// even if the working directory changes before Boot.
        /// </summary>
        readonly string m_dataDir;
        readonly bool m_editor;
        /// <summary>
        /// The dropdown that most recently reported itself shown, recorded by the
        /// TMP_Dropdown.OnShown handler that Boot adds; Pick checks that it is still expanded
        /// before using it.
        /// </summary>
        TMP_Dropdown m_openDropdown;

        /// <summary>The backend's address (the stand-in server, stubs/Server): the game's service addresses point there.</summary>
        public string Server { get; set; } = "http://127.0.0.1:5080";

        /// <summary>Where log lines and command output go.</summary>
        public Action<string> Output { get; set; } = Console.WriteLine;
        /// <summary>
        /// True once the game has asked to quit, whether through the quit command or through game
        /// code; Run reads no more lines after that.
        /// </summary>
        public bool Ended => Engine.QuitRequested;

        public Game(string dataDir, bool editor = false)
        {
            m_dataDir = Path.GetFullPath(dataDir);
            m_editor = editor;
        }

        /// <summary>
        /// Snapshot of every reassignable static field of the game assembly, holding the value it
        /// had right after its class constructor ran. It is filled by the first Boot only and
        /// shared by every Game instance in the process.
        /// </summary>
        static List<(FieldInfo field, object value)> s_statics;

        /// <summary>
        /// A start is a new program: the game's static fields go back to what they held before any
        /// game code ran (read once, the first time, and copied anew each start).
        /// </summary>
        static void FreshStatics()
        {
            if (s_statics == null)
            {
                s_statics = new List<(FieldInfo, object)>();
                foreach (Type t in typeof(SavegameManager).Assembly.GetTypes())
                {
                    // Open generic definitions have no static fields that can be read or set, so
                    // they are skipped, together with types whose names contain '<'.
                    if (t.IsGenericTypeDefinition || t.Name.Contains("<")) continue;
                    // The class constructor is forced to run before the fields are read, so the
                    // snapshot holds initialised values and not zeros. A class constructor runs
                    // only once per process, so on later starts the loop at the end of this method
                    // is the only thing that restores those values.
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    // DeclaredOnly records each field once, on the type that declares it, not
                    // again on every subclass. Constants and readonly statics are not recorded, so
                    // only fields that can be reassigned are reset.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) s_statics.Add((f, Copy(f.GetValue(null))));
                }
            }
            // Each start receives its own copy of the snapshot. A list or object that one run
            // changes through a static therefore never alters the snapshot or reaches the next
            // run.
            foreach (var (field, value) in s_statics) field.SetValue(null, Copy(value));
        }

        /// <summary>
        /// Dictionaries are rebuilt as a new instance of the same type holding the same keys and
        /// values, which are shared rather than cloned. Everything else goes through
        /// Engine.CloneValue, which is given a new, empty dictionary.
        /// </summary>
        static object Copy(object value)
        {
            if (!(value is System.Collections.IDictionary d)) return Engine.CloneValue(value, new Dictionary<object, object>());
            // Requires the dictionary type to have a public parameterless constructor, which
            // Activator calls.
            var copy = (System.Collections.IDictionary)Activator.CreateInstance(value.GetType());
            foreach (System.Collections.DictionaryEntry e in d) copy[e.Key] = e.Value;
            return copy;
        }

        /// <summary>
        /// The order of these steps matters. Statics and engine state are reset before anything
        /// reads them, and the data folder and editor flag are set before any scene is built. The
        /// service addresses are rewritten before the boot objects that use them exist, and the
        /// scenes are registered before the first LoadScene looks them up.
        /// </summary>
        public void Boot()
        {
            FreshStatics();
            Engine.Reset();
            Directory.CreateDirectory(m_dataDir);
            Application.persistentDataPath = m_dataDir;
            Application.isEditor = m_editor;
            // Each engine log line goes to Output with a prefix for its level; every type other
            // than Log and Warning (errors, asserts and exceptions) is printed as [error].
            Debug.Sink = (type, text) => Output((type == LogType.Log ? "[log] " : type == LogType.Warning ? "[warn] " : "[error] ") + text);
            TMP_Dropdown.OnShown += d => m_openDropdown = d;
            var api = Resources.Load<Grammarian.Brirelin.APIParameters>("APIParameters");
            // Every public field of the API parameters whose name ends in URI keeps only its path
            // and takes its scheme, host and port from Server. A stored address with path /v1/docs
            // becomes Server followed by /v1/docs. Any query string or fragment is dropped,
            // because AbsolutePath does not include them.
            foreach (FieldInfo f in typeof(Grammarian.Brirelin.APIParameters).GetFields().Where(f => f.Name.EndsWith("URI")))
                f.SetValue(api, Server + new Uri((string)f.GetValue(api)).AbsolutePath);
            Scenes.Server = Server;
            Scenes.Register();
            Scenes.BuildBoot();
            SceneManager.LoadScene(GameplaySettings.Instance.mainMenuScene);
            // Half a second of frames lets the main menu load and run its start-up code before the
            // first command reaches it.
            Engine.Run(0.5f);
        }

        /// <summary>Runs each line as a command; returns what the commands printed.</summary>
        public string Run(string commands)
        {
            var sb = new StringBuilder();
            // Lines are split on '\n' only; a trailing '\r' from Windows line endings is removed
            // later by the Trim in Execute.
            foreach (string line in commands.Split('\n'))
            {
                // Once the game has asked to quit, the rest of the script is skipped.
                if (Ended) break;
                string r = Execute(line);
                // Blank lines, comment lines and commands with no output add nothing; each other
                // result becomes exactly one line of the returned text.
                if (!string.IsNullOrEmpty(r)) sb.AppendLine(r);
            }
            return sb.ToString();
        }

        public string Execute(string line)
        {
            // The first word picks the command and the rest, trimmed, is its argument; lines that
            // start with # are comments and print nothing.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            // Any exception, from parsing an argument or from the game, becomes an 'error:' line
            // instead of stopping the script.
            try
            {
                switch (cmd)
                {
                    // wait S runs S seconds of frames. S is parsed with the invariant culture, so
                    // '0.5' means half a second whatever the machine's locale.
                    case "wait": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); return "";
                    case "screen": return Screen();
                    case "click": return Click(rest);
                    case "call": return Call(rest);
                    case "type": return Type(rest);
                    case "word": return Word(rest);
                    case "pick": return Pick(rest);
                    case "drag": return Drag(rest);
                    case "hold": return Hold(rest);
                    // Each input command changes the input state and then steps one frame so that
                    // the game sees the change.
                    case "plug": ReInput.PlugJoystick(0, rest); Engine.Step(); return "";
                    case "unplug":
                        foreach (Joystick j in ReInput.players.GetPlayer(0).controllers.Joysticks) ReInput.UnplugJoystick(j);
                        Engine.Step();
                        return "";
                    case "stick": return Stick(rest);
                    // Key names match KeyCode members ignoring case, so 'key escape' presses
                    // KeyCode.Escape; an unknown name throws and is reported as an error.
                    case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Engine.Step(); return "";
                    case "action":
                        string[] press = rest.Split(' ');
                        // action NAME [VALUE] presses a named action with the value 1 when none is
                        // given. An unknown name makes ReInput.Press return false, and that case
                        // returns a message without stepping a frame.
                        if (!ReInput.Press(0, press[0], press.Length > 1 ? float.Parse(press[1], CultureInfo.InvariantCulture) : 1f)) return "no action named " + press[0];
                        Engine.Step();
                        return "";
                    case "quit": Application.Quit(); return "";
                    default: return "unknown command: " + cmd;
                }
            }
            catch (Exception e)
            {
                // An exception thrown inside a method called by reflection arrives wrapped, so the
                // inner exception's message is shown instead, which is the game's own message.
                return "error: " + (e is TargetInvocationException t ? t.InnerException : e).Message;
            }
        }

        // ------------------------------------------------------------------ looking

        static IEnumerable<GameObject> Hierarchy()
        {
            // The roots are copied into a list before the walk. The children are still read
            // lazily, depth-first, each parent before its children in transform order.
            foreach (GameObject root in Engine.AllGameObjects().Where(g => g.transform.parent == null).ToList())
                foreach (GameObject g in Walk(root)) yield return g;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform) foreach (GameObject g in Walk(c.gameObject)) yield return g;
        }

        /// <summary>
        /// Joins the names from the root down with '/', for example Canvas/panel/okButton; sibling
        /// objects that share a name get the same path.
        /// </summary>
        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// Prints the active scene first, with any other loaded scenes in parentheses. Then it
        /// lists every active object's non-empty text, and last every active, enabled button,
        /// marking those that are not interactable. Texts and buttons each follow hierarchy order.
        /// </summary>
        string Screen()
        {
            var sb = new StringBuilder();
            string extra = string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
                .Where(s => s != SceneManager.GetActiveScene()).Select(s => s.name));
            sb.Append("scene " + SceneManager.GetActiveScene().name + (extra.Length > 0 ? " (+ " + extra + ")" : ""));
            var active = Hierarchy().Where(g => g.activeInHierarchy).ToList();
            foreach (GameObject g in active)
            {
                // A TMP text wins over a legacy Text on the same object.
                string text = g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<Text>()?.text;
                // Newlines inside a text print as ' | ', so each entry stays on one line of
                // output.
                if (!string.IsNullOrEmpty(text)) sb.Append("\ntext " + PathOf(g.transform) + ": " + text.Replace("\n", " | "));
            }
            foreach (GameObject g in active)
            {
                Button b = g.GetComponent<Button>();
                if (b != null && b.isActiveAndEnabled) sb.Append("\nbutton " + PathOf(g.transform) + (b.IsInteractable() ? "" : " (not interactable)"));
            }
            return sb.ToString();
        }

        /// <summary>The active object with that name, a path ending in it, or showing that text, drawn last (on top); NAME#N is the Nth of that name.</summary>
        public static GameObject Find(string name, Func<GameObject, bool> accept = null)
        {
            // Objects come in hierarchy order, so the last match is the one latest in that walk.
            // Among siblings under one canvas, that is the one drawn on top.
            var active = Hierarchy().Where(g => g.activeInHierarchy && (accept == null || accept(g))).ToList();
            int hash = name.LastIndexOf('#');
            // okButton#2 returns the second active object named exactly okButton, or null if there
            // are fewer than two. A '#' at the very start, or one not followed by a number, is
            // treated as part of a plain name.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth))
                return active.Where(g => g.name == name.Substring(0, hash)).Skip(nth - 1).FirstOrDefault();
            // An exact name or a path suffix is tried before the shown text. The leading '/' makes
            // the suffix test match whole names only: 'panel/okButton' matches
            // Canvas/panel/okButton but not Canvas/subpanel/okButton.
            return active.LastOrDefault(g => g.name == name || ("/" + PathOf(g.transform)).EndsWith("/" + name))
                ?? active.LastOrDefault(g => (g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<Text>()?.text) == name);
        }

        // ------------------------------------------------------------------ acting

        string Click(string name)
        {
            // An object that would receive a click (it or a parent has an IPointerClickHandler) is
            // preferred. Naming a button's label text therefore still clicks the button; any match
            // is used only when no such object exists.
            GameObject go = Find(name, g => ExecuteEvents.GetEventHandler<IPointerClickHandler>(g) != null) ?? Find(name);
            if (go == null) return "no active object named " + name;
            // The mouse button is also pressed in Input, for game code that reads the button
            // directly rather than through the click event.
            Input.Press(KeyCode.Mouse0);
            EventSystem.PointerMove(go);
            EventSystem.PointerClick(go);
            Engine.Step();
            return "";
        }

        string Type(string rest)
        {
            // type NAME TEXT: the first word names the field and everything after the first space
            // is typed exactly, spaces included; without text, an empty string is typed.
            int sp = rest.IndexOf(' ');
            string name = sp < 0 ? rest : rest.Substring(0, sp);
            string text = sp < 0 ? "" : rest.Substring(sp + 1);
            TMP_InputField field = Find(name, g => g.GetComponent<TMP_InputField>() != null)?.GetComponent<TMP_InputField>();
            if (field == null) return "no active input field named " + name;
            field.Type(text);
            Engine.Step();
            return "";
        }

        string Pick(string rest)
        {
            // Fails when no dropdown has been shown yet, or when the last one shown has since
            // closed.
            if (m_openDropdown == null || !m_openDropdown.IsExpanded) return "no open dropdown";
            // The argument is an option index, parsed with the invariant culture.
            m_openDropdown.Pick(int.Parse(rest, CultureInfo.InvariantCulture));
            Engine.Step();
            return "";
        }

        /// <summary>Screen point of a world point as the canvas that shows it sees it (overlay canvases draw in screen space).</summary>
        static Vector2 ToScreen(Transform t, Vector3 world)
        {
            Canvas canvas = t.GetComponentInParent<Canvas>();
            // An overlay canvas already lays its UI out in screen pixels, and an object with no
            // canvas is treated the same way: the world point is returned as is. Other canvases
            // project through their own camera, or through the main camera when they have none.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? (canvas.worldCamera ?? Camera.main) : null;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(world) : (Vector2)world;
        }

        /// <summary>Points at the first word that reads TEXT in the open document (the interactable text nearest the screen's centre), then clicks it.</summary>
        string Word(string text)
        {
            // Among all active, enabled interactable texts, the one whose rect centre lies nearest
            // the screen centre counts as the open document.
            Vector2 centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
            var texts = Hierarchy().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Grammarian.UI.InteractableText>())
                .Where(i => i != null && i.isActiveAndEnabled)
                .OrderBy(i => Vector2.Distance(ToScreen(i.transform, ((RectTransform)i.transform).TransformPoint(((RectTransform)i.transform).rect.center)), centre));
            Grammarian.UI.InteractableText target = texts.FirstOrDefault();
            if (target == null) return "no open document";
            TMP_Text tmp = target.GetComponent<TMP_Text>();
            TMP_TextInfo info = tmp.textInfo;
            // Finds the first word that equals TEXT exactly, case included. Words with no
            // characters are skipped before GetWord is asked. The default of -1 keeps 'not found'
            // apart from word 0.
            int w = Enumerable.Range(0, info.wordCount).FirstOrDefault(i => info.wordInfo[i].characterCount > 0 && info.wordInfo[i].GetWord() == text, -1);
            if (w < 0) return "no word " + text + " in the open document";
            TMP_WordInfo word = info.wordInfo[w];
            TMP_CharacterInfo first = info.characterInfo[word.firstCharacterIndex], last = info.characterInfo[word.lastCharacterIndex];
            // The midpoint of the first character's bottom-left corner and the last character's
            // top-right corner gives the word's centre in the text's local space.
            Vector3 local = (first.bottomLeft + last.topRight) * 0.5f;
            Input.mousePosition = ToScreen(tmp.transform, tmp.rectTransform.TransformPoint(local));
            EventSystem.PointerMove(target.gameObject);
            // The pointer moves onto the word and a frame runs first, so hover logic has the word
            // under the pointer before the click arrives.
            Engine.Step();
            Input.Press(KeyCode.Mouse0);
            EventSystem.PointerClick(target.gameObject);
            Engine.Step();
            return "";
        }

        /// <summary>Holds the controller's stick at (X, Y), each from -1 to 1, for S seconds, then lets it go.</summary>
        string Stick(string rest)
        {
            // stick X Y S needs all three numbers. With '1 0 0.5' the horizontal axis is held at 1
            // for half a second, then both axes return to 0, and one more frame lets the release
            // register.
            float[] v = rest.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            ReInput.SetAxis(0, RewiredConsts.Action.Horizontal, v[0]);
            ReInput.SetAxis(0, RewiredConsts.Action.Vertical, v[1]);
            Engine.Run(v[2]);
            ReInput.SetAxis(0, RewiredConsts.Action.Horizontal, 0);
            ReInput.SetAxis(0, RewiredConsts.Action.Vertical, 0);
            Engine.Step();
            return "";
        }

        /// <summary>Points at the object and holds the left mouse button down on it for S seconds, then lets go.</summary>
        string Hold(string rest)
        {
            // The seconds are the last word, so the object's name before it may contain spaces.
            int sp = rest.LastIndexOf(' ');
            GameObject go = Find(rest.Substring(0, sp));
            if (go == null) return "no active object named " + rest.Substring(0, sp);
            // The pointer is placed at the object's pivot, converted to screen space.
            Input.mousePosition = ToScreen(go.transform, go.transform.position);
            EventSystem.PointerMove(go);
            Input.Hold(KeyCode.Mouse0, true);
            EventSystem.PointerDown(go);
            // The button stays held while the frames run, so the game sees a long press and not a
            // click.
            Engine.Run(float.Parse(rest.Substring(sp + 1), CultureInfo.InvariantCulture));
            Input.Hold(KeyCode.Mouse0, false);
            EventSystem.PointerUp(go);
            Engine.Step();
            return "";
        }

        /// <summary>Presses on the object, drags it by (DX, DY) screen pixels over a few frames and lets go.</summary>
        string Drag(string rest)
        {
            // The last two words are DX and DY and everything before them is the name, so names
            // may contain spaces.
            string[] p = rest.Split(' ');
            string name = string.Join(" ", p.Take(p.Length - 2));
            GameObject go = Find(name, g => ExecuteEvents.GetEventHandler<IDragHandler>(g) != null);
            if (go == null) return "no active draggable object named " + name;
            Vector2 delta = new Vector2(float.Parse(p[p.Length - 2], CultureInfo.InvariantCulture), float.Parse(p[p.Length - 1], CultureInfo.InvariantCulture));
            // The press happens at the object's pivot in screen space.
            Vector2 start = ToScreen(go.transform, go.transform.position);
            Input.mousePosition = start;
            Input.Hold(KeyCode.Mouse0, true);
            EventSystem.PointerMove(go);
            EventSystem.PointerDown(go);
            Engine.Step();
            const int steps = 10;
            // The pointer moves in ten equal steps, each followed by a frame and then a drag event
            // carrying a tenth of the delta. Dragging by 100 0 moves 10 pixels per step and ends
            // at the start point plus (100, 0).
            for (int i = 1; i <= steps; i++)
            {
                Input.mousePosition = start + delta * i / steps;
                Engine.Step();
                EventSystem.PointerDrag(go, delta / steps);
            }
            Engine.Step();
            Input.Hold(KeyCode.Mouse0, false);
            EventSystem.PointerUp(go);
            // A tenth of a second of frames after the release lets drop handling finish before the
            // next command.
            Engine.Run(0.1f);
            return "";
        }

        string Call(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            // The text before the last dot is the type, so namespaced names such as A.B.C.Method
            // work; the method name itself cannot contain a dot.
            int dot = parts[0].LastIndexOf('.');
            string typeName = parts[0].Substring(0, dot), method = parts[0].Substring(dot + 1);
            string argText = parts.Length > 1 ? parts[1] : "";
            // The target is the first active component, in hierarchy order, whose short or full
            // type name matches.
            object target = Hierarchy().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>())
                .FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
            // With no live component, the type is looked up in every loaded assembly, by full name
            // first and then by short name.
            Type type = target?.GetType() ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName) ?? a.GetTypes().FirstOrDefault(t => t.Name == typeName)).FirstOrDefault(t => t != null);
            if (type == null) return "no type named " + typeName;
            // A ScriptableObject type with no live instance is loaded from Resources under its
            // type name, which is how settings assets can be called.
            if (target == null && typeof(ScriptableObject).IsAssignableFrom(type)) target = Resources.Load(type.Name, type);
            string[] args = argText.Length == 0 ? new string[0] : argText.Split(' ');
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .Where(x => x.Name == method).OrderBy(x => x.GetParameters().Length == args.Length ? 0 : 1).FirstOrDefault();
            if (m == null) return "no method " + typeName + "." + method;
            if (target == null && !m.IsStatic) return "no active " + typeName;
            ParameterInfo[] ps = m.GetParameters();
            // A method taking a single string receives the whole argument text, spaces included:
            // 'call X.Say hello there' passes 'hello there'.
            if (ps.Length == 1 && ps[0].ParameterType == typeof(string)) args = new[] { argText };
            // Missing trailing arguments take the parameter's declared default value.
            object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            object result = m.Invoke(m.IsStatic ? null : target, values);
            // One frame runs after the call so its effects show to the next command.
            Engine.Step();
            // A void method prints nothing; any other prints '= ' followed by its described
            // result.
            return m.ReturnType == typeof(void) ? "" : "= " + Describe(result);
        }

        /// <summary>
        /// Enums parse ignoring case. A Unity object parameter is found by name with Find and
        /// receives that object's component of the parameter type, or null when it has none. Other
        /// types go through ChangeType with the invariant culture, so '1.5' is one and a half.
        /// </summary>
        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return Find(s)?.GetComponent(t);
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A coroutine returned by a game method is only reported, not run. IFormattable values
        /// such as numbers format in the invariant culture; any other object is shown as the JSON
        /// from JsonUtility.
        /// </summary>
        static string Describe(object o) => o == null ? "null" : o is System.Collections.IEnumerator ? "(coroutine)" : o is string s ? s : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : JsonUtility.ToJson(o);
    }
}
