/*
 * Builds every scene and prefab the game loads, in code rather than from scene files. Register
 * maps each scene name in the game's settings to a builder: one builder per apartment, one shared
 * by all offices, plus builders for prefabs asked for through Resources. BuildBoot creates the
 * persistent objects once per start. Each builder creates the objects and components the game code
 * reaches for, calls Engine.FillPending, and only afterwards wires labels, listeners and values
 * onto the references the fill placed in the game's fields. Private fields are reached by
 * reflection through Set and Get, and persistent listeners name their methods as strings, so
 * renaming a game member breaks this wiring only at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grammarian;
using Grammarian.Brirelin;
using Grammarian.Gameplay;
using Grammarian.InputSystem;
using Grammarian.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// What the engine would load from the scene and prefab files, per scene name: which root
    /// components a scene has, which components sit together, the arrays the game indexes, the
    /// field values a scene sets and the listeners its events hold. No layout, art or logic.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The backend's address, which the scenes' service fields point at.</summary>
        public static string Server;

        /// <summary>
        /// Registration only maps names to builders; nothing is built until a scene or prefab is
        /// loaded. The settings assets must already be loadable, because every scene name comes
        /// from them.
        /// </summary>
        public static void Register()
        {
            GameplaySettings settings = GameplaySettings.Instance;
            SceneManager.Register(settings.mainMenuScene, MainMenu);
            SceneManager.Register(settings.introScene, Intro);
            SceneManager.Register(settings.outroScene, Outro);
            SceneManager.Register(settings.endDemoScene, EndDemo);
            SceneManager.Register(settings.creditsScene, Credits);
            SceneManager.Register(settings.battleScene, Battle);
            SceneManager.Register("DocDebugger", DocDebugger);
            SceneManager.Register("AuthorTools", AuthorTools);
            for (int i = 0; i < ApartmentSettings.Instance.data.Count; i++)
            {
                // A fresh copy of i for each pass: the lambda runs later, when the scene loads.
                // Capturing i itself would give every apartment the final value of the loop.
                int index = i;
                SceneManager.Register(ApartmentSettings.Instance.data[i].sceneName, () => Apartment(index));
            }
            // All office scenes share one builder; the office name it shows comes from the save
            // data when the scene is built.
            foreach (OfficeSettings.OfficeData office in OfficeSettings.Instance.officeData)
                SceneManager.Register(office.sceneName, Office);
            RegisterPrefabs();
            // The fader prefab gets a Canvas, an Animator and the CanvasFader that drives them,
            // built only when first asked for.
            Resources.RegisterPrefab("CanvasFader", () => Engine.BuildPrefab("CanvasFader", go =>
            {
                go.AddComponent<Canvas>();
                go.AddComponent<Animator>();
                go.AddComponent<CanvasFader>();
            }));
        }

        // ------------------------------------------------------------------ helpers

        static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            // SetParent with false keeps local values, so a new child sits at its parent's origin
            // instead of keeping a world position.
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type c in components) go.AddComponent(c);
            return go;
        }

        static T Add<T>(string name, Transform parent, bool active = true) where T : Component
        {
            GameObject go = Obj(name, parent);
            T c = go.AddComponent<T>();
            // The component is added while the object is still active; a panel created inactive is
            // switched off only after that.
            go.SetActive(active);
            return c;
        }

        static TMP_Text Label(Transform parent, string name, string text)
        {
            var t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>A button whose onClick holds the given listeners (target, method, optional argument).</summary>
        static Button Button(Transform parent, string name, string label, params (Object target, string method, object arg)[] listeners)
        {
            // Reuses a button of that name that already sits directly under the parent, such as
            // one the fill created, instead of adding a second one. A label is added on every call
            // that gives one, and the listeners are added to any that are already there.
            Button b = parent.Find(name)?.GetComponent<Button>() ?? Add<Button>(name, parent);
            // A null label adds no text, for buttons whose text the game writes itself.
            if (label != null) Label(b.transform, "label", label);
            // Each listener calls the named method on its target, with the optional argument; the
            // listeners of one event run in the order they were added.
            foreach (var l in listeners) b.onClick.AddPersistentListener(l.target, l.method, l.arg);
            return b;
        }

        static (Object, string, object) On(Object target, string method, object arg = null) => (target, method, arg);

        static Canvas Canvas(string name, params Type[] components)
        {
            // Every canvas gets a GraphicRaycaster so pointer events can reach its UI; the extra
            // component types go on the same root object.
            GameObject go = Obj(name, null, new[] { typeof(Canvas), typeof(GraphicRaycaster) }.Concat(components).ToArray());
            return go.GetComponent<Canvas>();
        }

        /// <summary>The scene's main camera (each scene has its own).</summary>
        static Camera SceneCamera()
        {
            GameObject camera = Obj("Main Camera", null, typeof(Camera));
            // Camera.main finds its camera by this tag, and ToScreen in Game falls back to
            // Camera.main.
            camera.tag = "MainCamera";
            return camera.GetComponent<Camera>();
        }

        /// <summary>
        /// Binds an action id to player 0, the player every action in these scenes uses.
        /// </summary>
        static RewiredPlayerAction Action(int actionId) => new RewiredPlayerAction { playerID = RewiredConsts.Player.Player0, actionID = actionId };

        /// <summary>A panel's modal backdrop (a UIDim on the panel's own object): Cancel or a click on it calls the panel's BACK method.</summary>
        static void DimBack(Component panel, string back)
        {
            // The panel must already carry a UIDim on its own object; a dim on a child is not
            // found.
            var dim = panel.GetComponent<UIDim>();
            dim.backAction = Action(RewiredConsts.Action.Cancel);
            // Back on the dim calls the panel's named method with no argument.
            dim.onBack.AddPersistentListener(panel, back);
        }

        // ------------------------------------------------------------------ boot objects

        /// <summary>The persistent objects every scene finds: player, managers, input, API and the player canvas.</summary>
        public static void BuildBoot()
        {
            // Everything built here lasts across scene loads and is created again on each Boot.
            Engine.Build(() =>
            {
                GameObject player = Obj("Player", null, typeof(PlayerManager), typeof(MusicManager), typeof(AudioManager));
                player.GetComponent<PlayerManager>().useSaveData = true;
                MusicManager music = player.GetComponent<MusicManager>();
                music.fadeDuration = 1f;
                // Two music sources are created as children of the player; neither plays on its
                // own when it starts.
                music.audioSources = new List<AudioSource> { Add<AudioSource>("musicSourceA", player.transform), Add<AudioSource>("musicSourceB", player.transform) };
                foreach (AudioSource s in music.audioSources) s.playOnAwake = false;

                Add<TimeManager>("TimeManager", null);
                Add<GraphicManager>("GraphicManager", null);
                var input = Obj("InputSystem", null, typeof(InputManager), typeof(EventSystem), typeof(RewiredStandaloneInputModule), typeof(GrammarianInputManager)).GetComponent<GrammarianInputManager>();
                Add<RuntimeBrirelinAPI>("RuntimeBrirelinAPI", null);

                Canvas canvas = Canvas("CanvasPlayer", typeof(CanvasPlayer));
                Transform c = canvas.transform;
                // The popup, reminder, inventory and music panels each get a UIDim next to their
                // own component and start hidden; DimBack relies on those dims further down.
                foreach (var (name, panel) in new[] { ("popupWindow", typeof(WindowPopup)), ("reminderWindow", typeof(UIReminderWindow)), ("inventoryUI", typeof(UIInventory)), ("musicPlayer", typeof(UIMusicPlayer)) })
                    Obj(name, c, panel, typeof(UIDim)).SetActive(false);
                var notif = Add<UIMusicNotif>("musicNotif", c, false);
                // Two tweens on the notification, told apart by id and played only when the game
                // asks for them.
                foreach (string id in new[] { "Show", "Hide" })
                {
                    var anim = notif.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>();
                    anim.id = id;
                    anim.animationType = DG.Tweening.DOTweenAnimationType.LocalMove;
                    // Show moves the notification to its local origin and Hide moves it 200 units
                    // up.
                    anim.endValueV3 = id == "Show" ? Vector3.zero : new Vector3(0, 200, 0);
                    anim.autoPlay = false;
                    // When Hide finishes, it deactivates the notification object.
                    if (id == "Hide") anim.onComplete.AddPersistentListener(notif.gameObject, nameof(GameObject.SetActive), false);
                }
                Obj("pauseUI", c, typeof(UIPause), typeof(UIDim)).SetActive(false);
                Add<UISmartWatch>("smartWatchUI", c, false);
                var pointer = Add<UIMousePointer>("pointer", c, false);
                // Everything after the fill works on references it has set on the canvas
                // components, such as cp.smartWatchUI and cp.bagButton, so none of it can move
                // above this line.
                Engine.FillPending();
                // Needs the InputSystem object's components and the pointer to exist; it reads the
                // input manager's filled mouse reference.
                VirtualPointer(input, pointer);

                var cp = canvas.GetComponent<CanvasPlayer>();
                cp.smartWatchUI.gameObject.AddComponent<Animator>();
                // The time bar's manager reference is cleared, and any child the fill created for
                // it is destroyed.
                Unset(cp.smartWatchUI.timebar, nameof(UITimeProgress.m_gameplayManager));
                // The time bar runs from "9:0" to "17:0", the same times the office sets as its
                // day, and its colour goes from red at point 0 to green at point 1.
                cp.smartWatchUI.timebar.minTime = "9:0";
                cp.smartWatchUI.timebar.maxTime = "17:0";
                cp.smartWatchUI.timebar.interpolation = new List<UITimeProgress.InterpolateData>
                {
                    new UITimeProgress.InterpolateData { valuePoint = 0f, color = Color.red },
                    new UITimeProgress.InterpolateData { valuePoint = 1f, color = Color.green },
                };
                BagPanel(cp.inventoryUI);
                MusicPanel(cp.musicPlayer);
                // The bag button's listeners run in the order added, so Initialize fills the
                // inventory before Show opens it.
                cp.bagButton.onClick.AddPersistentListener(cp.inventoryUI, nameof(UIInventory.Initialize));
                cp.bagButton.onClick.AddPersistentListener(cp.inventoryUI, nameof(UIInventory.Show));
                cp.musicButton.onClick.AddPersistentListener(cp.musicPlayer, nameof(UIMusicPlayer.Show));
                cp.pauseButton.onClick.AddPersistentListener(cp.pauseUI, nameof(UIPause.Open));
                // Each button is paired with the controller action that triggers it; Shortcut also
                // shows that action's id as the button's hint.
                foreach (var (button, action) in new[] { (cp.bagButton, RewiredConsts.Action.Shortcut_Left), (cp.musicButton, RewiredConsts.Action.Shortcut_Right), (cp.shopButton, RewiredConsts.Action.Shortcut_Up),
                    (cp.sleepButton, RewiredConsts.Action.Shortcut_Down), (cp.exitButton, RewiredConsts.Action.Shortcut_Button_1), (cp.doneButton, RewiredConsts.Action.Shortcut_Button_2) })
                    Shortcut(button, action);
                // The effects, tooltips, slow-motion effect and card all start hidden.
                foreach (Transform fx in new[] { cp.correctEffect, cp.moodEffect, cp.staminaEffect, cp.tooltipGameplay, cp.tooltipReview, cp.slowmoFX, cp.cardTransform })
                    fx.gameObject.SetActive(false);
                // Each tooltip gets an empty 'text' label for the game to fill.
                Label(cp.tooltipGameplay, "text", "");
                Label(cp.tooltipReview, "text", "");
                // The popup's three buttons get labels only.
                Button(cp.popupWindow.transform, "okButton", "OK");
                Button(cp.popupWindow.transform, "yesButton", "Yes");
                Button(cp.popupWindow.transform, "noButton", "No");
                // Resume closes the pause panel and Main menu goes back to the menu, each through
                // a method of UIPause.
                Button(cp.pauseUI.transform, "resumeButton", "Resume", On(cp.pauseUI, nameof(UIPause.Close)));
                Button(cp.pauseUI.transform, "mainMenuButton", "Main menu", On(cp.pauseUI, nameof(UIPause.ToMainMenu)));
                // Cancel or a click on the dim closes each of these four panels through its own
                // Close method.
                DimBack(cp.pauseUI, nameof(UIPause.Close));
                DimBack(cp.inventoryUI, nameof(UIInventory.Close));
                DimBack(cp.musicPlayer, nameof(UIMusicPlayer.Close));
                DimBack(cp.reminderWindow, nameof(UIReminderWindow.Close));
                // These five get a DeactivateTimer with a duration of 1.5; the slow-motion effect
                // and the card get none.
                foreach (Transform fx in new[] { cp.correctEffect, cp.moodEffect, cp.staminaEffect, cp.tooltipGameplay, cp.tooltipReview })
                    fx.gameObject.AddComponent<Grammarian.DeactivateTimer>().duration = 1.5f;
            });
        }

        /// <summary>
        /// The controller's pointer: the stick moves it and Submit clicks with it; its moves reach the
        /// input manager and the pointer graphic, its buttons the input manager. Also the glyph fonts.
        /// </summary>
        static void VirtualPointer(GrammarianInputManager input, UIMousePointer pointer)
        {
            // The input manager is told which pointer graphic to move, and the pointer is told
            // which image is its arrow.
            Set(input, "m_pointerUI", pointer);
            Set(pointer, "m_pointerObject", Add<Image>("arrow", pointer.transform).rectTransform);
            // m_mouse must already have been set by the fill; this only sets it up.
            var mouse = Get<Rewired.Components.PlayerMouse>(input, "m_mouse");
            // The mouse follows player 0. Its axes take the stick's Horizontal and Vertical
            // actions, and its left and right buttons take Submit and Cancel.
            mouse.playerId = RewiredConsts.Player.Player0;
            (mouse.xAxis.actionId, mouse.yAxis.actionId) = (RewiredConsts.Action.Horizontal, RewiredConsts.Action.Vertical);
            (mouse.leftButton.actionId, mouse.rightButton.actionId) = (RewiredConsts.Action.Submit, RewiredConsts.Action.Cancel);
            // Position changes go to both the input manager and the pointer graphic; button
            // changes go to the input manager only.
            mouse.onScreenPositionChanged.AddPersistentListener(input, nameof(GrammarianInputManager.UpdatePointer));
            mouse.onScreenPositionChanged.AddPersistentListener(pointer, nameof(UIMousePointer.OnScreenPositionChanged));
            mouse.onButtonStateChanged.AddPersistentListener(input, nameof(GrammarianInputManager.UpdateMouseButtons));
            // Field names come from the font names: Default fills m_defaultFont and NintendoSwitch
            // fills m_nintendoSwitchFont. Each field gets an empty font asset named after its
            // font.
            foreach (string font in new[] { "Default", "Xbox", "PlayStation", "NintendoSwitch" })
            {
                var asset = ScriptableObject.CreateInstance<TMP_FontAsset>();
                asset.name = font + " glyphs";
                Set(input, "m_" + char.ToLower(font[0]) + font.Substring(1) + "Font", asset);
            }
        }

        /// <summary>A controller shortcut on a button, with the hint that shows while the virtual pointer is in use.</summary>
        static void Shortcut(Button button, int action)
        {
            var shortcut = button.gameObject.AddComponent<UIVMouseButton>();
            // The bracketed action id becomes a 'hint' label on the button, and that label is the
            // target the UIVMouseButton shows.
            Set(shortcut, "m_targetUI", Label(button.transform, "hint", "[" + action + "]").rectTransform);
            // The same action id is stored on the shortcut, which ties the button to that action.
            Set(shortcut, "m_action", action);
        }

        /// <summary>Lets the virtual pointer reach a world object's mouse handlers, which the engine calls for the real mouse only.</summary>
        static void PointerEvents(MonoBehaviour target)
        {
            // The target must already carry a NonUIEventHandler. Each of its events calls the
            // matching mouse message by name; a click calls OnMouseUpAsButton.
            var handler = target.GetComponent<NonUIEventHandler>();
            handler.onPointerEnter.AddPersistentListener(target, "OnMouseEnter");
            handler.onPointerExit.AddPersistentListener(target, "OnMouseExit");
            handler.onPointerDown.AddPersistentListener(target, "OnMouseDown");
            handler.onClick.AddPersistentListener(target, "OnMouseUpAsButton");
        }

        // ------------------------------------------------------------------ main menu

        static void MainMenu()
        {
            // Objects first, then one fill, then wiring on what the fill supplied, such as
            // menu.uiDownload, newGame's selection objects and the rating window's buttons.
            SceneCamera();
            Canvas canvas = Canvas("CanvasMainMenu", typeof(CanvasMainMenu));
            Transform c = canvas.transform;
            var mainMenu = Add<UIMainMenu>("uiMainMenu", c);
            // The title carries a ButtonCheat with a duration of 3; CheatPanel makes its click
            // open the cheat panel.
            Label(mainMenu.transform, "title", "Grammarian").gameObject.AddComponent<Grammarian.UI.Cheat.ButtonCheat>().duration = 3f;
            var cheat = Add<Grammarian.UI.Cheat.UICheat>("uiCheat", mainMenu.transform, false);
            Add<Button>("wishlistButton", mainMenu.transform).gameObject.AddComponent<ButtonWishlist>();
            Add<VersionText>("versionText", c);
            Add<TestModeTag>("testModeTag", c);
            var newGame = Add<UINewGame>("uiNewGame", c, false);
            var settings = Add<UISettings>("uiSettings", c, false);
            var feedback = Add<UIUserFeedback>("uiFeedback", c, false);
            var rating = Add<UIRatingWindow>("uiRating", c, false);
            // Five star images, star1 to star5 in that order, become the rating window's image
            // list.
            Set(rating, "m_images", Enumerable.Range(1, 5).Select(i => Add<Image>("star" + i, rating.transform)).ToList());
            Set(rating, "m_androidRateLink", "https://play.google.com/store");
            Set(rating, "m_iosRateLink", "https://www.apple.com/app-store/");
            var bgm = Add<AudioSource>("bgmSource", c);
            bgm.playOnAwake = false;
            bgm.loop = true;
            // The menu music is loaded from Resources under Music/Menu, on a looping source that
            // does not start by itself.
            bgm.clip = Resources.Load<AudioClip>("Music/Menu");
            Engine.FillPending();

            var menu = canvas.GetComponent<CanvasMainMenu>();
            // The download panel starts hidden, with its message ready for when it is shown.
            menu.uiDownload.gameObject.SetActive(false);
            Label(menu.uiDownload, "message", "Downloading documents...");
            // Each menu button calls one method of the canvas, the main menu, the settings or the
            // feedback form.
            Button(mainMenu.transform, "newGameButton", "New game", On(menu, nameof(CanvasMainMenu.ToNewGame)));
            Button(mainMenu.transform, "continueButton", "Continue", On(menu, nameof(CanvasMainMenu.ContinueGame)));
            Button(mainMenu.transform, "settingsButton", "Settings", On(settings, nameof(UISettings.Show)));
            Button(mainMenu.transform, "creditsButton", "Credits", On(menu, nameof(CanvasMainMenu.ShowCredit)));
            Button(mainMenu.transform, "quitButton", "Quit", On(mainMenu, nameof(UIMainMenu.ExitGame)));
            Button(mainMenu.transform, "feedbackButton", "Feedback", On(feedback, nameof(UIUserFeedback.OpenFeedback)));
            Button(mainMenu.transform, "facebookButton", "Facebook", On(feedback, nameof(UIUserFeedback.OpenFacebook)));
            Button(mainMenu.transform, "twitterButton", "Twitter", On(feedback, nameof(UIUserFeedback.OpenTwitter)));
            Button(mainMenu.transform, "discordButton", "Discord", On(feedback, nameof(UIUserFeedback.OpenDiscord)));
            FeedbackPanel(feedback);
            CheatPanel(cheat, mainMenu);
            Set(mainMenu, "m_exitAction", Action(RewiredConsts.Action.Cancel));
            // The wishlist button was added bare before the fill; its label is found by name and
            // added now.
            Label(mainMenu.transform.Find("wishlistButton"), "label", "Wishlist");
            Label(Get<Button>(rating, "m_askLaterButton").transform, "label", "Ask me later");
            Label(Get<Button>(rating, "m_neverAskButton").transform, "label", "Never ask");

            // Escape backs out of the new-game screen.
            newGame.backKey = KeyCode.Escape;
            Label(newGame.transform, "title", "Who are you?");
            Button(newGame.maleSelectionObj, "maleButton", "Male", On(newGame, nameof(UINewGame.SelectMaleCharacter)));
            Button(newGame.femaleSelectionObj, "femaleButton", "Female", On(newGame, nameof(UINewGame.SelectFemaleCharacter)));
            // Each gender has its own name field, limited to 12 characters.
            foreach (var (nameObj, prefix) in new[] { (newGame.maleNameObj, "male"), (newGame.femaleNameObj, "female") })
            {
                var field = Add<TMP_InputField>(prefix + "NameField", nameObj);
                field.characterLimit = 12;
                // Create first passes its field to CreateNewCharacter and then starts the game;
                // listeners run in this order, so the character exists before PlayNewGame runs.
                Button(nameObj, prefix + "CreateButton", "Create",
                    On(newGame, nameof(UINewGame.CreateNewCharacter), field),
                    On(menu, nameof(CanvasMainMenu.PlayNewGame)));
            }
            Button(newGame.transform, "backButton", "Back", On(newGame, nameof(UINewGame.Back)));

            SettingsPanel(settings);
        }

        /// <summary>The cheat panel: opened by holding the title, its save fields and sliders, its buttons and its log.</summary>
        static void CheatPanel(Grammarian.UI.Cheat.UICheat cheat, UIMainMenu mainMenu)
        {
            // The title's ButtonCheat click activates the cheat panel's object directly.
            mainMenu.transform.Find("title").GetComponent<Grammarian.UI.Cheat.ButtonCheat>().onClick.AddPersistentListener(cheat.gameObject, nameof(GameObject.SetActive), true);
            // The mood slider tops out at 5 and the stamina slider at 100.
            Get<Slider>(cheat, "m_moodSlider").maxValue = 5;
            Get<Slider>(cheat, "m_staminaSlider").maxValue = 100;
            var log = Get<Grammarian.UI.Cheat.UILog>(cheat, "m_log");
            // The log's ScrollRect comes from the fill and gets a new vertical scrollbar.
            log.GetComponent<ScrollRect>().verticalScrollbar = Add<Scrollbar>("scrollbar", log.transform);
            Transform c = cheat.transform;
            Button(c, "cheatSaveButton", "Save", On(cheat, nameof(Grammarian.UI.Cheat.UICheat.Save)));
            Button(c, "cheatNewButton", "New save", On(cheat, nameof(Grammarian.UI.Cheat.UICheat.CreateNewSavegame)));
            Button(c, "cheatDeleteButton", "Delete save", On(cheat, nameof(Grammarian.UI.Cheat.UICheat.DeleteSavegame)));
            Button(c, "cheatDialogsButton", "All dialogs seen", On(cheat, nameof(Grammarian.UI.Cheat.UICheat.TriggerAllDialogs)));
            Button(c, "cheatTutorialsButton", "All tutorials seen", On(cheat, nameof(Grammarian.UI.Cheat.UICheat.TriggerAllTutorials)));
            // Close deactivates the panel's own object, the reverse of what the title does.
            Button(c, "cheatCloseButton", "Close", On(cheat.gameObject, nameof(GameObject.SetActive), false));
        }

        /// <summary>The feedback form: its topics (the grammar-error topic second, as the code picks it), the endpoint, the key and the social links.</summary>
        static void FeedbackPanel(UIUserFeedback feedback)
        {
            // The grammar-error topic must stay second. Each bucket id is the lower-cased type
            // name, so GrammaticalError gives grammaticalerror.
            Set(feedback, "m_feedbackBuckets", new[] { ("Feedback", UIUserFeedback.FeedbackType.Feedback), ("Grammar error", UIUserFeedback.FeedbackType.GrammaticalError), ("Bug report", UIUserFeedback.FeedbackType.BugReport), ("Improvement", UIUserFeedback.FeedbackType.Improvement), ("Others", UIUserFeedback.FeedbackType.Others) }
                .Select(b => new UIUserFeedback.FeedbackBucket { name = b.Item1, type = b.Item2, bucketId = b.Item2.ToString().ToLowerInvariant() }).ToList());
            // Feedback is posted to Server's /feedback path, so it reaches the same backend as the
            // rest of the game's services.
            Set(feedback, "m_feedbackPostLink", Server + "/feedback");
            Set(feedback, "m_apiKey", "feedback-key-1");
            Set(feedback, "m_facebookLink", "https://www.facebook.com/");
            Set(feedback, "m_twitterLink", "https://twitter.com/");
            Set(feedback, "m_discordLink", "https://discord.com/");
            TMP_Dropdown topics = Get<TMP_Dropdown>(feedback, "m_feedbackTypeDropdown");
            // The dropdown gets a caption and a template, starting inactive, to open with; its
            // options are not set here.
            topics.captionText = Add<TextMeshProUGUI>("caption", topics.transform);
            topics.template = Add<RectTransform>("Template", topics.transform, false);
            // The blocker starts hidden.
            Get<GameObject>(feedback, "m_dimBlocker").SetActive(false);
            // Cancel works as back on the form's close dim.
            Get<UIDim>(feedback, "m_closeUIDim").backAction = Action(RewiredConsts.Action.Cancel);
            Label(Get<Button>(feedback, "m_sendButton").transform, "label", "Send");
            Label(Get<Button>(feedback, "m_closeButton").transform, "label", "Close");
        }

        /// <summary>The settings panel: dropdowns in their rows (the code hides a row through the dropdown's parent), sliders and buttons.</summary>
        static void SettingsPanel(UISettings settings)
        {
            Transform s = settings.transform;
            Label(s, "title", "Settings");
            // Each dropdown is moved into a new row object named after it, resolutionDropdown into
            // resolutionRow. The resolution list starts empty, and the other two get their fixed
            // options.
            foreach (var (field, options) in new[] { ("resolutionDropdown", new string[0]), ("graphicModeDropdown", new[] { "Fullscreen", "Windowed" }), ("textModeDropdown", new[] { "Normal", "Larger", "Gigantic" }) })
            {
                TMP_Dropdown d = (TMP_Dropdown)typeof(UISettings).GetField(field).GetValue(settings);
                Transform row = Obj(field.Replace("Dropdown", "Row"), s).transform;
                d.transform.SetParent(row, false);
                d.captionText = Add<TextMeshProUGUI>("caption", d.transform);
                // The option texts are the labels the dropdown shows, in the given order.
                d.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
                // Each template starts inactive under its dropdown.
                d.template = Add<RectTransform>("Template", d.transform, false);
            }
            // Each volume slider calls its own update method when its value changes.
            settings.masterSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateMasterVolume));
            settings.musicSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateMusicVolume));
            settings.sfxSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateSFXVolume));
            // Save first writes the settings to the save game and then closes the panel.
            Button(s, "saveButton", "Save", On(settings, nameof(UISettings.UpdateSaveGame)), On(settings, nameof(UISettings.Close)));
            Button(s, "closeButton", "Close", On(settings, nameof(UISettings.Close)));
            // Its dim comes after the loader has filled the form's own dim, so that field does not take this one.
            settings.gameObject.AddComponent<UIDim>();
            Engine.FillPending();
            // DimBack takes the first UIDim on the settings object itself and wires Cancel and
            // clicks on it to Close.
            DimBack(settings, nameof(UISettings.Close));
        }

        // ------------------------------------------------------------------ cutscenes and credits

        /// <summary>A cutscene page with its music timing and its skip button.</summary>
        static CanvasCutscene Cutscene(string name, string page)
        {
            // Shared by the intro and the outro; both get the same durations, and Escape or Submit
            // skips.
            SceneCamera();
            Canvas canvas = Canvas(name, typeof(CanvasCutscene));
            Label(canvas.transform, "page", page);
            // cutscene.skipButton is used below and must come from this fill.
            Engine.FillPending();
            var cutscene = canvas.GetComponent<CanvasCutscene>();
            cutscene.cutsceneDuration = 6f;
            cutscene.buttonDuration = 3f;
            cutscene.bgmDelay = 0.5f;
            cutscene.bgmFadeInDuration = 1f;
            cutscene.bgmFadeOutDuration = 1f;
            cutscene.skipKey = KeyCode.Escape;
            cutscene.skipAction = Action(RewiredConsts.Action.Submit);
            // The skip button is looked up by name under the skip object, so it reuses the one
            // there.
            Button(cutscene.skipButton, "skipButton", "Skip", On(cutscene, nameof(CanvasCutscene.Skip)));
            return cutscene;
        }

        static void Intro()
        {
            CanvasCutscene cutscene = Cutscene("CanvasIntro", "Your first day at the office starts tomorrow. Rest well.");
            // The apartment scene to go to is looked up once, while the intro is built, from the
            // current apartment data.
            cutscene.onCompleted.AddPersistentListener(cutscene, nameof(CanvasCutscene.GoToScene), ApartmentSettings.Instance.GetCurrentApartmentData().sceneName);
        }

        static void Outro()
        {
            CanvasCutscene cutscene = Cutscene("CanvasOutro", "From intern to senior editor: the paper is in good hands.");
            // The outro goes on to the credits when it completes.
            cutscene.onCompleted.AddPersistentListener(cutscene, nameof(CanvasCutscene.OpenCredits));
        }

        static void EndDemo()
        {
            SceneCamera();
            Canvas canvas = Canvas("CanvasEndDemo", typeof(DemoCutscene));
            Label(canvas.transform, "page", "Thanks for playing the demo!");
            Engine.FillPending();
            var demo = canvas.GetComponent<DemoCutscene>();
            demo.stayDuration = 3f;
            // demo.buttonTransform comes from the fill; its button returns to the main menu.
            Button(demo.buttonTransform, "menuButton", "Main menu", On(demo, nameof(DemoCutscene.ToMainMenu)));
        }

        static void Credits()
        {
            SceneCamera();
            Canvas canvas = Canvas("CanvasCredits", typeof(UICredit));
            Engine.FillPending();
            var credits = canvas.GetComponent<UICredit>();
            credits.speed = 100f;
            // Cancel works as back on the credits.
            credits.backAction = Action(RewiredConsts.Action.Cancel);
            // The scrolling area gets a content object holding a single line of credits.
            credits.movingCreditRect.content = Add<RectTransform>("content", credits.movingCreditRect.transform);
            Label(credits.movingCreditRect.content, "credit", "Grammarian | Writing, design and code by the Grammarian team | Thanks for playing");
            Button(canvas.transform, "backButton", "Back", On(credits, nameof(UICredit.Back)));
        }

        // ------------------------------------------------------------------ prefabs

        /// <summary>Which component each prefab that the assets name carries (its fields come from its JSON).</summary>
        static readonly (string path, Type component)[] s_prefabs =
        {
            ("Furniture/Bed1", typeof(StaminaFurniture)), ("Furniture/Bed2", typeof(StaminaFurniture)), ("Furniture/Fridge1", typeof(StaminaFurniture)),
            ("Furniture/Cooker1", typeof(ItemFurniture)), ("Furniture/CoffeMaker1", typeof(ItemFurniture)), ("Furniture/TableSet1", typeof(MoodFurniture)),
            ("Furniture/TV1", typeof(MoodFurniture)), ("Furniture/Plants1", typeof(MoodFurniture)), ("Furniture/Paintings1", typeof(MoodFurniture)),
            ("Inventory/Empty", typeof(Inventory)), ("Inventory/Coffee", typeof(InvStamina)), ("Inventory/Noodles", typeof(InvStamina)),
            ("Inventory/Chocolate", typeof(InvMood)), ("Inventory/Magnifier", typeof(InvMagnifier)), ("Inventory/Hourglass", typeof(InvSlowdown)),
        };

        /// <summary>The rule book's page prefabs that BriefingAssets names, one a subtopic, each holding its rule's text.</summary>
        static readonly (string id, string rule)[] s_briefingPages =
        {
            ("1.1", "Some words are often misspelled. Write 'receive', 'separate' and 'definitely', not 'recieve', 'seperate' or 'definately'."),
            ("1.2", "Keep the letters you do not hear, as in 'knife' and 'Wednesday', and check doubled letters: 'necessary', 'accommodate', 'address'."),
            ("1.3", "Words that sound alike differ in meaning: 'their' (of them), 'there' (that place), 'they're' (they are); 'its' (of it), 'it's' (it is)."),
            ("2.1", "The verb agrees with its subject: 'she writes', 'they write'. Words between the subject and the verb do not change the subject."),
            ("2.2", "A finished action takes the past tense: 'yesterday she wrote', not 'yesterday she writes'. Irregular verbs have their own forms: 'went', 'bought'."),
            ("2.3", "Use 'an' before a vowel sound and 'a' before a consonant sound: 'an hour', 'an email', 'a user', 'a report'."),
        };

        static void RegisterPrefabs()
        {
            // Each prefab is built only when Resources asks for its path. The part after the first
            // '/' names it, so Furniture/Bed1 gives an object named Bed1.
            foreach (var (path, component) in s_prefabs)
                Resources.RegisterPrefab(path, () => Engine.BuildPrefab(path.Substring(path.IndexOf('/') + 1), go =>
                {
                    // Inventory items are UI and get an Image; every other component here is world
                    // furniture with a sprite and a 2D box collider.
                    if (typeof(Inventory).IsAssignableFrom(component)) go.AddComponent<Image>();
                    else { go.AddComponent<SpriteRenderer>(); go.AddComponent<BoxCollider2D>(); }
                    // The prefab's own component is added last, after its visuals and collider.
                    go.AddComponent(component);
                }));
            // Registers Briefing/1.1 to Briefing/2.3; each page is named 'page ' plus its id and
            // holds its rule in a 'text' label.
            foreach (var (id, rule) in s_briefingPages)
                Resources.RegisterPrefab("Briefing/" + id, () => Engine.BuildPrefab("page " + id, go => Label(go.transform, "text", rule)));
        }

        /// <summary>A reference the scene leaves empty (the code finds it at run time): the loader's filled child goes.</summary>
        static void Unset(Component owner, string field)
        {
            // The object is destroyed only when the field holds a component on a direct child of
            // the owner, the kind the fill creates; a reference to anything elsewhere is only
            // cleared.
            if (Get<Object>(owner, field) is Component c && c.transform.parent == owner.transform) Object.DestroyImmediate(c.gameObject);
            Set(owner, field, null);
        }

        /// <summary>
        /// Looks up instance fields of any visibility on the object's runtime type. Private fields
        /// declared on a base class are not found, and a wrong name leaves GetField with null,
        /// which throws.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Same lookup as Set; the cast throws if the field's value is of another type.
        /// </summary>
        static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        /// <summary>The tutorial overlay: one page a step under each type's container, each with a button to go on.</summary>
        static void TutorialPages(CanvasTutorial tutorial)
        {
            // The tutorial's own object gets a Canvas.
            tutorial.gameObject.AddComponent<Canvas>();
            var pages = new (Transform container, string[] texts)[]
            {
                (tutorial.office, new[] { "This is your desk. Open a document from the pile.", "Finish the documents before the office closes." }),
                (tutorial.document, new[] { "Click each wrong word, or pick the right option in each gap." }),
                (tutorial.lvComplete, new[] { "Your pay depends on how many answers were right." }),
                (tutorial.bag, new[] { "Items in your bag restore stamina or mood." }),
                (tutorial.apartment, new[] { "This is home. The evening is yours until you sleep.", "Furniture helps you every night." }),
                (tutorial.shop, new[] { "Buy items, furniture and music here." }),
                (tutorial.transport, new[] { "Choose how to get to work. Faster ways cost money." }),
                (tutorial.battle, new[] { "Answer faster and better than your rival." }),
            };
            // Pages are named page1, page2 and so on in each container; each holds a 'text' label
            // and a nextButton with no listener.
            foreach (var (container, texts) in pages)
                for (int i = 0; i < texts.Length; i++)
                {
                    Transform page = Obj("page" + (i + 1), container).transform;
                    Label(page, "text", texts[i]);
                    Button(page, "nextButton", "Next");
                }
        }

        /// <summary>The dialog box: portraits, names, text, next button and three option buttons.</summary>
        static void DialogPanel(UIDialog dialog)
        {
            // Both name plates get an empty 'name' label for the game to fill.
            Label(dialog.leftNameObject, "name", "");
            Label(dialog.rightNameObject, "name", "");
            // The button is found again by its own name under its parent, so the existing next
            // button receives the label and no second button is made.
            Button(dialog.nextButton.transform.parent, dialog.nextButton.name, "Next");
            // Three option buttons, option1 to option3, in that order; the game fills their
            // labels.
            dialog.optionButtons = Enumerable.Range(1, 3).Select(i => Button(dialog.transform, "option" + i, null)).ToList();
            // They start hidden, each with an empty label.
            foreach (Button b in dialog.optionButtons) { Label(b.transform, "label", ""); b.gameObject.SetActive(false); }
            // Submit advances the dialog.
            Set(dialog, "m_nextAction", Action(RewiredConsts.Action.Submit));
            // The text speed and portrait timing, colours and ease are set here because no scene
            // file provides them.
            dialog.textSpeed = 60f;
            dialog.portraitTransitionDuration = 0.2f;
            dialog.activeColor = Color.white;
            dialog.inactiveColor = Color.gray;
            dialog.portraitEase = DG.Tweening.Ease.OutQuad;
        }

        // ------------------------------------------------------------------ shop, bag and music player

        static void BagPanel(UIInventory bag)
        {
            // The bag holds four items.
            bag.capacity = 4;
            Label(bag.transform, "title", "Bag");
            // Use calls UseSelectedInventory on the bag.
            Button(bag.useButton.transform.parent, bag.useButton.name, "Use", On(bag, nameof(UIInventory.UseSelectedInventory)));
            Button(bag.transform, "closeButton", "Close", On(bag, nameof(UIInventory.Close)));
            // The bag's tutorial prefab comes from the fill and gets its pages here.
            TutorialPages(bag.tutorialPrefab);
        }

        static void MusicPanel(UIMusicPlayer player)
        {
            Label(player.transform, "title", "Music player");
            // Each player button calls the UIMusicPlayer method of the same meaning.
            Button(player.transform, "musicPlayButton", "Play", On(player, nameof(UIMusicPlayer.Play)));
            Button(player.transform, "musicPauseButton", "Pause", On(player, nameof(UIMusicPlayer.Pause)));
            Button(player.transform, "musicNextButton", "Next", On(player, nameof(UIMusicPlayer.Next)));
            Button(player.transform, "musicPreviousButton", "Previous", On(player, nameof(UIMusicPlayer.Previous)));
            Button(player.transform, "musicCloseButton", "Close", On(player, nameof(UIMusicPlayer.Close)));
        }

        /// <summary>An item entry of the shop: cost, icon and the locked, sold and selected overlays.</summary>
        static void ShopItem(InventoryItem item)
        {
            // Each shop entry gets 'Locked' and 'Sold out' texts, and all three overlays start
            // hidden.
            Label(item.lockedTransform, "text", "Locked");
            Label(item.soldTransform, "text", "Sold out");
            foreach (Transform t in new[] { item.lockedTransform, item.soldTransform, item.selectedTransform }) t.gameObject.SetActive(false);
        }

        static void ShopPanels(UIShop shop, Transform canvas)
        {
            UIShopInventory items = shop.inventoryShop;
            // The item shop shows at most six items, and its discount list holds 10, 20 and 30.
            items.maxItems = 6;
            items.discountPattern = new List<int> { 10, 20, 30 };
            Label(shop.mainShop, "title", "Shop");
            Button(shop.mainShop, "itemsButton", "Items", On(shop, nameof(UIShop.OpenInventoryShop)));
            Button(shop.mainShop, "apartmentsButton", "Apartments", On(shop, nameof(UIShop.OpenApartmentShop)));
            Button(shop.transform, "backButton", "Back", On(shop, nameof(UIShop.Back)));
            // All six entry templates, normal and discounted, get their overlays.
            foreach (InventoryItem item in new InventoryItem[] { items.consumablePrefab, items.furniturePrefab, items.musicPrefab, items.discountConsumable, items.discountFurniture, items.discountMusic })
                ShopItem(item);
            foreach (InventoryItem discount in new InventoryItem[] { items.discountConsumable, items.discountFurniture, items.discountMusic })
            {
                // Discounted entries also need Sale, Name and Type texts, and a 'Full Price' text
                // inside a 'Button Buy' child, which the game finds by those names.
                foreach (string child in new[] { "Sale", "Name", "Type" }) Label(discount.transform, child, "");
                Label(Obj("Button Buy", discount.transform).transform, "Full Price", "");
            }
            // Buy calls RequestToBuy on the item shop.
            Button(items.purchaseButton.transform.parent, items.purchaseButton.name, "Buy", On(items, nameof(UIShopInventory.RequestToBuy)));
            // The locked and sold-out texts start hidden.
            foreach (Transform t in new[] { items.lockedTxt.transform, items.soldTxt.transform }) t.gameObject.SetActive(false);
            // One entry per apartment in the settings; each entry's id equals its index in
            // ApartmentSettings data, as does each apartment scene's index.
            for (int i = 0; i < ApartmentSettings.Instance.data.Count; i++)
            {
                var apartment = Add<ApartmentItem>("apartment" + (i + 1), shop.apartmentShop.transform);
                apartment.apartmentID = i;
            }
            // The shop's tutorial pages go on the apartment canvas's tutorial, so that canvas must
            // already carry a CanvasApartment.
            TutorialPages(canvas.GetComponent<CanvasApartment>().tutorialPrefab);
        }

        // ------------------------------------------------------------------ apartment

        static void Apartment(int index)
        {
            SceneCamera();
            Canvas canvas = Canvas("CanvasApartment", typeof(CanvasApartment));
            Transform c = canvas.transform;
            var apartment = canvas.GetComponent<CanvasApartment>();
            // index is the apartment's position in ApartmentSettings data, taken from the
            // registration loop.
            apartment.apartmentID = index;
            // The evening starts at "19:0", ends at "23:30" at the latest, and the next morning
            // starts at "7:0", all in the same H:M form.
            apartment.startingNightTime = "19:0";
            apartment.maxNightTime = "23:30";
            apartment.morningTime = "7:0";
            apartment.pauseAction = Action(RewiredConsts.Action.Start);
            var transport = Add<UITransport>("transportUI", c, false);
            // The shop panel gets a UIDim beside it; DimBack further down relies on that dim.
            Obj("shopUI", c, typeof(UIShop), typeof(UIDim)).SetActive(false);
            var dialog = Add<UIDialog>("dialogUI", c, false);
            Obj("sleepDim", c, typeof(Image), typeof(SleepDim)).SetActive(false);
            var news = Add<UINews>("newsUI", c, false);
            var unlock = Add<UIUnlockInventory>("unlockInvUI", c, false);
            // The unlock window gets its own dim.
            unlock.gameObject.AddComponent<UIDim>();
            var trivia = Add<UITriviaWindow>("triviaWindow", c, false);
            // The transport fader is a root object with its own Canvas, not a child of the
            // apartment canvas.
            Obj("TransportFader", null, typeof(Canvas), typeof(Animator), typeof(TransportFader)).SetActive(false);
            var furniture = Add<FurnitureManager>("FurnitureManager", null);
            // One instance of each furniture asset goes under the manager. Each is renamed to its
            // asset's name, because Instantiate would otherwise add '(Clone)'.
            foreach (Furniture f in Resources.Load<FurnitureAssets>("FurnitureAssets").furnitures)
                Object.Instantiate(f, furniture.transform).name = f.name;
            // The trivia furniture carries a NonUIEventHandler so PointerEvents can route the
            // virtual pointer to it.
            var triviaFurniture = Obj("TriviaFurniture", null, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(TriviaFurniture), typeof(NonUIEventHandler)).GetComponent<TriviaFurniture>();
            Add<Grammarian.Gameplay.Misc.AlarmClock>("AlarmClock", null);
            // The apartment's display name is shown as a label.
            Label(c, "apartmentName", ApartmentSettings.Instance.data[index].displayName);
            // apartment.shopUI, apartment.sleepDim and the transport fader reference used below
            // all come from this fill.
            Engine.FillPending();

            DialogPanel(dialog);
            // The virtual pointer reaches the trivia furniture through its mouse messages.
            PointerEvents(triviaFurniture);
            ShopPanels(apartment.shopUI, c);
            // Back on the shop's dim calls UIShop.Back.
            DimBack(apartment.shopUI, nameof(UIShop.Back));
            // The work button gets only a label.
            Button(transport.workButton.transform.parent, transport.workButton.name, "Go to work");
            // The transport item's overlays start hidden, and its select button gets no label.
            foreach (Transform t in new[] { transport.itemPrefab.selectedTransform, transport.itemPrefab.lockedTransform }) t.gameObject.SetActive(false);
            Button(transport.itemPrefab.transform, "selectButton", null);
            Button(news.transform, "closeButton", "OK", On(news, nameof(UINews.Close)));
            // These five parts of the unlock window are moved into its panel, so they show and
            // hide with it.
            foreach (string field in new[] { "m_okButton", "m_icon", "m_itemName", "m_itemEffect", "m_itemDescription" })
                Get<Component>(unlock, field).transform.SetParent(Get<RectTransform>(unlock, "m_panel"), false);
            // OK moves the unlock window on to its next entry.
            Button(Get<Button>(unlock, "m_okButton").transform.parent, "m_okButton", "OK", On(unlock, nameof(UIUnlockInventory.Next)));
            // The unlock window's button delay and its two texts are set by reflection; the texts
            // keep [item_name] exactly as written.
            Set(unlock, "m_buttonDelay", 0.5f);
            Set(unlock, "m_inventoryDescription", "You can now buy [item_name] in the shop.");
            Set(unlock, "m_musicDescription", "You got a [item_name]! Play your music any time.");
            // The trivia window's OK button gets a label only.
            Button(Get<Button>(trivia, "okButton").transform.parent, "okButton", "OK");
            var sleepDim = apartment.sleepDim;
            // The sleep dim and the transport fader each take their timings in seconds.
            sleepDim.fadeDuration = 0.5f;
            sleepDim.stayDuration = 1.5f;
            var fader = apartment.transportFader;
            fader.inDuration = 0.5f;
            fader.loopDuration = 1.5f;
            fader.outDuration = 0.5f;
        }

        // ------------------------------------------------------------------ office

        /// <summary>A document prefab: a world-space canvas with a collider that drags on the desk, the text in a scroll view with its highlight layers.</summary>
        static T DocumentPrefab<T>(string name, UIDocument.UIType uiType) where T : UIDocument
        {
            // doc is set inside the build callback and returned afterwards, so it holds the new
            // component only if BuildPrefab runs the callback before it returns.
            T doc = null;
            Engine.BuildPrefab(name, go =>
            {
                // The document lives on the UI layer.
                go.layer = LayerMask.NameToLayer("UI");
                // A world-space canvas, so the document sits on the desk as an object rather than
                // an overlay.
                go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                go.AddComponent<GraphicRaycaster>();
                // The 2D collider and the kinematic body, which code moves instead of physics, let
                // the document be dragged on the desk and picked up by the tray's trigger.
                go.AddComponent<BoxCollider2D>().size = new Vector2(90, 120);
                go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                go.AddComponent<DraggableUI>();
                doc = go.AddComponent<T>();
                go.AddComponent<HintManager>();
                var hover = go.AddComponent<HoverHighlight2>();
                // The UI type decides which of the three office slots the prefab fills.
                doc.uiType = uiType;
                ((RectTransform)go.transform).sizeDelta = new Vector2(1000, 800);
                doc.scrollRect = Add<ScrollRect>("scrollRect", go.transform);
                ((RectTransform)doc.scrollRect.transform).sizeDelta = new Vector2(1000, 800);
                // The body text carries the clickable text and its highlight manager, and serves
                // as the scroll content.
                GameObject text = Obj("tmpText", doc.scrollRect.transform, typeof(TextMeshProUGUI), typeof(InteractableText), typeof(HighlightManager));
                ((RectTransform)text.transform).sizeDelta = new Vector2(900, 600);
                doc.scrollRect.content = (RectTransform)text.transform;
                doc.tmpText = text.GetComponent<TMP_Text>();
                doc.tmpText.fontSize = 28;
                doc.highlightManager = text.GetComponent<HighlightManager>();
                // Hints draw on their own highlight layer under the text.
                go.GetComponent<HintManager>().hintHighlight = Add<HighlightManager>("hintHighlight", text.transform);
                WordNavigation(hover, text);
                // Only CT documents get a dropdown, and it is created before the fill runs.
                if (doc is UIDocumentCT ct) ct.dropdown = DropdownCT(go.transform);
                Engine.FillPending();
                // For other documents the hover's dropdown reference is cleared, together with any
                // child the fill made for it.
                if (!(doc is UIDocumentCT)) Unset(hover, nameof(HoverHighlight2.m_dropdown));
                // The briefing button comes from the fill and is labelled Rules.
                Label(doc.briefingButton.transform, "label", "Rules");
                // The avatar uses a seed.
                doc.avatar.useSeed = true;
                // Only the body text takes the pointer: the panel lies behind it and the header beside it.
                foreach (Graphic g in go.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = g.gameObject == text;
            });
            return doc;
        }

        /// <summary>The CT dropdown: a DropdownCT2 that follows the text, with its template list (a scroll view whose content lays out the items).</summary>
        static DropdownCT2 DropdownCT(Transform parent)
        {
            // The dropdown follows the text through its FollowObject.
            GameObject go = Obj("dropdown", parent, typeof(DropdownCT2), typeof(FollowObject));
            var dropdown = go.GetComponent<DropdownCT2>();
            dropdown.captionText = Add<TextMeshProUGUI>("caption", go.transform);
            // The template is a scroll view, hidden at first, whose content stacks its items 4
            // units apart.
            var template = Add<ScrollRect>("Template", go.transform, false);
            template.content = Add<RectTransform>("content", template.transform);
            template.content.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 4;
            dropdown.template = (RectTransform)template.transform;
            // item and itemLabel are the row template and its text.
            dropdown.itemTemplate = Add<RectTransform>("item", template.content);
            dropdown.itemText = Add<TextMeshProUGUI>("itemLabel", dropdown.itemTemplate);
            // The target sorting order is set to 100.
            dropdown.targetSortingOrder = 100;
            // The dropdown starts hidden until the game opens it.
            go.SetActive(false);
            return dropdown;
        }

        /// <summary>A review document: the text with right and wrong highlights, the leaderboard rank and the page buttons.</summary>
        static T ReviewPrefab<T>(string name) where T : UIReviewDocument
        {
            // Like DocumentPrefab, the result is set inside the callback and returned after
            // BuildPrefab.
            T review = null;
            Engine.BuildPrefab(name, go =>
            {
                go.AddComponent<Canvas>();
                review = go.AddComponent<T>();
                review.scrollRect = Add<ScrollRect>("scrollRect", go.transform);
                GameObject text = Obj("tmpText", review.scrollRect.transform, typeof(TextMeshProUGUI), typeof(InteractableText));
                ((RectTransform)text.transform).sizeDelta = new Vector2(900, 600);
                review.tmpText = text.GetComponent<TMP_Text>();
                // Right and wrong answers each get their own highlight layer over the text.
                review.rightHighlight = Add<HighlightManager>("rightHighlight", text.transform);
                review.wrongHighlight = Add<HighlightManager>("wrongHighlight", text.transform);
                var leaderboard = Add<UIReviewLeaderboard>("leaderboard", go.transform);
                // The leaderboard's two messages are set by reflection, [score] kept as written.
                Set(leaderboard, "m_defaultMessage", "You did better than [score]% of players.");
                Set(leaderboard, "m_topScoreMessage", "Nobody did better!");
                // The avatar, the page buttons, briefing and report buttons used below come from
                // this fill.
                Engine.FillPending();
                review.avatar.useSeed = true;
                // Previous and next page buttons each get a UIVMouseButtonII, with the label as
                // its inactive UI and the bracketed action id as its active UI.
                foreach (var (button, label, action) in new[] { (review.prevButton, "Previous", RewiredConsts.Action.Command_Left), (review.nextButton, "Next", RewiredConsts.Action.Command_Right) })
                {
                    var shortcut = Button(button.transform.parent, button.name, null).gameObject.AddComponent<UIVMouseButtonII>();
                    Set(shortcut, "m_inactiveUI", Label(button.transform, "label", label).rectTransform);
                    Set(shortcut, "m_activeUI", Label(button.transform, "hint", "[" + action + "]").rectTransform);
                    Set(shortcut, "m_action", action);
                }
                // Rules and Report a mistake get labels only.
                Button(review.briefingButton.transform.parent, review.briefingButton.name, "Rules");
                Button(review.reportButton.transform.parent, review.reportButton.name, "Report a mistake");
            });
            return review;
        }

        /// <summary>The rule book: topic and subtopic buttons in an index, a page view and the scroll bars it resets.</summary>
        static void BriefingPanel(UIBriefing briefing)
        {
            // Index entries get an empty label for the game to fill.
            Label(briefing.topicIndexPrefab.transform, "label", "");
            Label(briefing.subtopicIndexPrefab.transform, "label", "");
            // The page view and the index each get a vertical scrollbar.
            briefing.pageviewScroll.verticalScrollbar = Add<Scrollbar>("scrollbar", briefing.pageviewScroll.transform);
            briefing.indexScroll.verticalScrollbar = Add<Scrollbar>("scrollbar", briefing.indexScroll.transform);
            // The close button gets a label only.
            Button(briefing.closeButton.transform.parent, briefing.closeButton.name, "Close");
        }

        /// <summary>The combo display: its count and caption sit on the panel that it shows and hides.</summary>
        static void ComboPanel(UICombo combo)
        {
            // The count and the caption are moved under the panel, so hiding the panel hides them.
            combo.comboText.transform.SetParent(combo.panel.transform, false);
            combo.captionText.transform.SetParent(combo.panel.transform, false);
        }

        static void Office()
        {
            // Prefabs first: they fill their own fields before the scene's objects exist.
            var ftw = new[] { UIDocument.UIType.Normal, UIDocument.UIType.Story, UIDocument.UIType.Consequential }.Select(t => DocumentPrefab<UIDocumentFTW>("document FTW " + t, t)).ToArray();
            // The document prefabs come in the order Normal, Story, Consequential, and the tuple
            // assignments below depend on that order.
            var ct = new[] { UIDocument.UIType.Normal, UIDocument.UIType.Story, UIDocument.UIType.Consequential }.Select(t => DocumentPrefab<UIDocumentCT>("document CT " + t, t)).ToArray();
            // The three review prefabs of each kind share one name; indices 0, 1 and 2 fill the
            // normal, story and consequential slots below.
            var reviewFtw = new[] { 0, 1, 2 }.Select(i => ReviewPrefab<UIReviewDocumentFTW>("review FTW")).ToArray();
            var reviewCt = new[] { 0, 1, 2 }.Select(i => ReviewPrefab<UIReviewDocumentCT>("review CT")).ToArray();
            // The battle fader prefab carries its own Canvas and Animator.
            var battleFader = Engine.BuildPrefab("battleFader", go => { go.AddComponent<Canvas>(); go.AddComponent<Animator>(); go.AddComponent<Grammarian.Battle.UI.FaderBeginBattle>(); });

            SceneCamera();
            Canvas canvas = Canvas("CanvasGameplay", typeof(CanvasGameplay), typeof(ComboManager));
            Transform c = canvas.transform;
            var gameplay = canvas.GetComponent<CanvasGameplay>();
            (gameplay.normalFTWPrefab, gameplay.storyFTWPrefab, gameplay.consequentialFTWPrefab) = (ftw[0], ftw[1], ftw[2]);
            (gameplay.normalCTPrefab, gameplay.storyCTPrefab, gameplay.consequentialCTPrefab) = (ct[0], ct[1], ct[2]);
            // The office reads stage save data and the arrival time, and runs its day from "9:0"
            // to "17:0".
            gameplay.useStageSaveData = true;
            gameplay.useArrivalTime = true;
            gameplay.startingTime = "9:0";
            gameplay.endingTime = "17:0";
            gameplay.pauseAction = Action(RewiredConsts.Action.Start);
            Add<UIBriefing>("briefingUI", c, false);
            var dim = Add<UIDim>("dimUI", c, false);
            var dialog = Add<UIDialog>("dialogUI", c, false);
            var procrastination = Add<UIProcrastination>("procrastinationUI", c, false);
            Obj("sleepDim", c, typeof(Image), typeof(SleepDim)).SetActive(false);
            // docDeskPos sits below and left of the canvas centre, and docUIPos stays at the
            // origin.
            Obj("docDeskPos", c).transform.localPosition = new Vector3(-300, -300, 0);
            Obj("docUIPos", c);
            var combo = Add<UICombo>("comboUI", c);
            // The name shown follows the save's current stage, so the save must be loaded before
            // this scene builds.
            Label(c, "officeName", OfficeSettings.Instance.GetDisplayName(SavegameManager.Instance.data.currentStage));
            // The briefing object carries a NonUIEventHandler so PointerEvents can route the
            // virtual pointer to it, and a UIVMouseBrief for the controller.
            GameObject briefingObject = Obj("BriefingObject", null, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(BriefingObject), typeof(NonUIEventHandler), typeof(UIVMouseBrief));
            briefingObject.transform.position = new Vector3(-500, 200, 0);
            briefingObject.GetComponent<BoxCollider2D>().size = new Vector2(200, 150);
            GameObject tray = Obj("DocumentTray", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(DocumentTray));
            tray.transform.position = new Vector3(400, -300, 0);
            tray.GetComponent<BoxCollider2D>().size = new Vector2(150, 150);
            // The tray's collider is a trigger: a document entering it is detected, not blocked.
            tray.GetComponent<BoxCollider2D>().isTrigger = true;

            Canvas lvCanvas = Canvas("CanvasLvComplete", typeof(CanvasLvComplete), typeof(RuntimeLeaderboardAPI));
            var lv = lvCanvas.GetComponent<CanvasLvComplete>();
            lv.battleFader = battleFader.GetComponent<Grammarian.Battle.UI.FaderBeginBattle>();
            // Leaderboard requests go to Server's /leaderboard path.
            Set(lvCanvas.GetComponent<RuntimeLeaderboardAPI>(), "m_leaderboardURI", Server + "/leaderboard");
            var score = Add<UIScore>("scoreUI", lvCanvas.transform);
            // Each pass-grade text sits inside its own row object.
            score.passGradeSuccessText = Add<TextMeshProUGUI>("passGradeSuccessText", Obj("passedRow", score.transform).transform);
            score.passGradeFailedText = Add<TextMeshProUGUI>("passGradeFailedText", Obj("failedRow", score.transform).transform);
            var review = Add<UIReview>("reviewUI", lvCanvas.transform);
            (review.normalFTWPrefab, review.storyFTWPrefab, review.consequentialFTWPrefab) = (reviewFtw[0], reviewFtw[1], reviewFtw[2]);
            (review.normalCTPrefab, review.storyCTPrefab, review.consequentialCTPrefab) = (reviewCt[0], reviewCt[1], reviewCt[2]);
            // The review keeps its own briefing panel, separate from the office's.
            review.briefingUI = Add<UIBriefing>("reviewBriefingUI", review.transform, false);
            review.reviewDim = Add<UIDim>("reviewDim", review.transform);
            review.briefingDim = Add<UIDim>("briefingDim", review.transform, false);
            // gameplay.tutorialPrefab, gameplay.briefingUI, gameplay.buttonGuide,
            // gameplay.sleepDim and review.feedbackUI used below all come from this fill.
            Engine.FillPending();

            DialogPanel(dialog);
            // Cancel works as back on the office dim.
            dim.backAction = Action(RewiredConsts.Action.Cancel);
            ComboPanel(combo);
            TutorialPages(gameplay.tutorialPrefab);
            PointerEvents(briefingObject.GetComponent<BriefingObject>());
            Set(briefingObject.GetComponent<UIVMouseBrief>(), "m_spriteRenderer", briefingObject.GetComponent<SpriteRenderer>());
            // The briefing object's sprite and controller action are set by reflection.
            Set(briefingObject.GetComponent<UIVMouseBrief>(), "m_action", RewiredConsts.Action.Shortcut_Up);
            // Both briefing panels, the office's and the review's, get the same labels and
            // scrollbars.
            BriefingPanel(gameplay.briefingUI);
            BriefingPanel(review.briefingUI);
            gameplay.buttonGuide.gameObject.SetActive(false);
            Button(procrastination.okButton.transform.parent, procrastination.okButton.name, "Back to work");
            Label(Obj("title", score.transform).transform, "text", "Today's score");
            // Review and Score switch the level-complete canvas between its two views; Go home
            // leaves the office.
            Button(score.transform, "reviewButton", "Review", On(lv, nameof(CanvasLvComplete.SetModeToReview)));
            Button(score.transform, "homeButton", "Go home", On(lv, nameof(CanvasLvComplete.GoHome)));
            Button(review.transform, "scoreButton", "Score", On(lv, nameof(CanvasLvComplete.SetModeToScore)));
            // Back on the review dim returns to the score view, and back on the briefing dim
            // closes only the briefing.
            review.reviewDim.onBack.AddPersistentListener(lv, nameof(CanvasLvComplete.SetModeToScore));
            review.briefingDim.onBack.AddPersistentListener(review, nameof(UIReview.CloseBriefing));
            // The review's feedback form is set up like the main menu's and starts hidden.
            FeedbackPanel(review.feedbackUI);
            review.feedbackUI.gameObject.SetActive(false);
            var sleepDim = gameplay.sleepDim;
            // Same sleep-dim timings as in the apartment.
            sleepDim.fadeDuration = 0.5f;
            sleepDim.stayDuration = 1.5f;
        }
    
        // ------------------------------------------------------------------ battle

        /// <summary>The pointer's word highlight and the controller's word moves over a document's text.</summary>
        static void WordNavigation(HoverHighlight2 hover, GameObject text)
        {
            // The pointer's word highlight draws on its own layer under the text.
            hover.highlight = Add<HighlightManager>("hoverHighlight", text.transform);
            hover.targetText = text.GetComponent<InteractableText>();
            // Controller word moves use player 0's four Document actions.
            Set(hover, "m_playerID", RewiredConsts.Player.Player0);
            Set(hover, "m_leftAction", RewiredConsts.Action.Document_Left);
            Set(hover, "m_rightAction", RewiredConsts.Action.Document_Right);
            Set(hover, "m_upAction", RewiredConsts.Action.Document_Up);
            Set(hover, "m_downAction", RewiredConsts.Action.Document_Down);
        }

        /// <summary>A battle document: the text with the player's and the enemy's highlights and the enemy's cursor over it.</summary>
        static T BattleDocumentPrefab<T>(string name) where T : Grammarian.Battle.UI.UIBattleDocument
        {
            // Same shape as DocumentPrefab, without the drag collider, body and hint manager; the
            // result is returned the same way.
            T doc = null;
            Engine.BuildPrefab(name, go =>
            {
                go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                go.AddComponent<GraphicRaycaster>();
                var hover = go.AddComponent<HoverHighlight2>();
                doc = go.AddComponent<T>();
                ((RectTransform)go.transform).sizeDelta = new Vector2(1000, 800);
                doc.scrollRect = Add<ScrollRect>("scrollRect", go.transform);
                ((RectTransform)doc.scrollRect.transform).sizeDelta = new Vector2(1000, 800);
                GameObject text = Obj("tmpText", doc.scrollRect.transform, typeof(TextMeshProUGUI), typeof(InteractableText));
                ((RectTransform)text.transform).sizeDelta = new Vector2(900, 600);
                doc.scrollRect.content = (RectTransform)text.transform;
                doc.tmpText = text.GetComponent<TMP_Text>();
                doc.tmpText.fontSize = 28;
                // Player and enemy each get a highlight layer, and the enemy cursor, hidden at
                // first, moves over the same text.
                doc.playerHighlight = Add<HighlightManager>("playerHighlight", text.transform);
                doc.enemyHighlight = Add<HighlightManager>("enemyHighlight", text.transform);
                doc.enemyCursor = Add<Grammarian.Battle.UI.EnemyCursor>("enemyCursor", text.transform, false);
                // The cursor is given the text it moves over and a speed of 5.
                Set(doc.enemyCursor, "m_targetText", doc.tmpText);
                Set(doc.enemyCursor, "m_speed", 5f);
                WordNavigation(hover, text);
                if (doc is Grammarian.Battle.UI.UIBattleDocCT ct)
                {
                    // CT battle documents also get a dropdown and a third layer for wrong answers.
                    ct.dropdown = DropdownCT(go.transform);
                    ct.wrongHighlight = Add<HighlightManager>("wrongHighlight", text.transform);
                }
                Engine.FillPending();
                // As in DocumentPrefab, other documents lose the hover's dropdown reference.
                if (!(doc is Grammarian.Battle.UI.UIBattleDocCT)) Unset(hover, nameof(HoverHighlight2.m_dropdown));
                Label(doc.briefingButton.transform, "label", "Rules");
                doc.avatar.useSeed = true;
                // Only the body text takes the pointer, as in DocumentPrefab.
                foreach (Graphic g in go.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = g.gameObject == text;
            });
            return doc;
        }

        static void Battle()
        {
            // Both document prefabs are built before the scene's own objects.
            var ftw = BattleDocumentPrefab<Grammarian.Battle.UI.UIBattleDocFTW>("battle FTW");
            var ct = BattleDocumentPrefab<Grammarian.Battle.UI.UIBattleDocCT>("battle CT");
            Camera camera = SceneCamera();

            // The battle manager, the AI runtime and the combo manager share one object.
            GameObject managerObject = Obj("BattleManager", null, typeof(Grammarian.Battle.Gameplay.BattleManager), typeof(Grammarian.Battle.Gameplay.AIRuntime), typeof(ComboManager));
            var manager = managerObject.GetComponent<Grammarian.Battle.Gameplay.BattleManager>();
            Set(manager, "m_ftwPrefab", ftw);
            Set(manager, "m_ctPrefab", ct);
            // The manager's private fields are set by reflection: its prefabs, the use of player
            // parameters, the pause action and the camera.
            Set(manager, "m_usePlayerParameters", true);
            Set(manager, "m_pauseAction", Action(RewiredConsts.Action.Start));
            Set(manager, "m_camera", camera);
            // The battle music source is a child of the manager, named after the field it fills;
            // it loops and does not start by itself.
            var bgm = Add<AudioSource>("m_bgmSource", managerObject.transform);
            bgm.clip = Resources.Load<AudioClip>("Music/Battle");
            bgm.loop = true;
            bgm.playOnAwake = false;

            Canvas canvas = Canvas("CanvasBattle");
            // The canvas is given the scene's camera as its world camera.
            canvas.worldCamera = camera;
            Transform c = canvas.transform;
            Add<UIBriefing>("briefingUI", c, false);
            Add<UIDim>("topDim", c, false);
            Add<UIDialog>("dialogUI", c, false);
            var progress = Add<Grammarian.Battle.UI.UIBattleProgress>("progressUI", c);
            // Three particle spawners, named after their fields, each with a tween speed of 2000.
            foreach (string spawner in new[] { "m_playerParticleSpawner", "m_enemyParticleSpawner", "m_wrongParticleSpawner" })
                Set(Add<Grammarian.Battle.UI.ParticleSpawner>(spawner, progress.transform), "m_tweenSpeed", 2000f);
            // Both scores start at '0', each with a UIScoreText.
            Label(progress.transform, "m_uiPlayerScore", "0").gameObject.AddComponent<Grammarian.Battle.UI.UIScoreText>();
            Label(progress.transform, "m_uiEnemyScore", "0").gameObject.AddComponent<Grammarian.Battle.UI.UIScoreText>();
            Set(progress, "m_tweenDuration", 0.3f);
            var battleDialog = Add<Grammarian.Battle.UI.UIBattleDialog>("battleDialog", c);
            Add<Grammarian.Battle.UI.DialogBalloon>("m_leftBalloon", battleDialog.transform, false);
            Add<Grammarian.Battle.UI.DialogBalloon>("m_rightBalloon", battleDialog.transform, false);
            var lvComplete = Add<Grammarian.Battle.UI.UILvComplete>("lvComplete", c, false);
            // The job title sits in the win object and the demote message in the lose object;
            // [level] stays in the message as written.
            Set(lvComplete, "m_jobTitle", Label(Obj("m_winObject", lvComplete.transform).transform, "m_jobTitle", ""));
            Set(lvComplete, "m_demoteMessage", Label(Obj("m_loseObject", lvComplete.transform).transform, "m_demoteMessage", "You drop back to level [level]."));
            // The enemy view and the bottom bar are set on the manager as roots for the enemy
            // index and the document index.
            Transform enemyView = Obj("m_enemyView", c).transform, bottom = Obj("m_bottomUI", c).transform;
            Set(manager, "m_enemyView", enemyView);
            Set(manager, "m_bottomUI", bottom);
            var enemyIndex = Add<Grammarian.Battle.UI.EnemyDocumentIndex>("enemyDocumentIndex", enemyView);
            // The enemy index gets a tween with id Show_In that waits to be played.
            var showIn = enemyIndex.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>();
            showIn.id = "Show_In";
            showIn.autoPlay = false;
            var indexText = Add<Grammarian.Battle.UI.DocumentIndexText>("documentIndexText", bottom);
            Add<Grammarian.Battle.UI.UIBattleTimer>("battleTimer", c);
            var combo = Add<UICombo>("comboUI", c);
            Add<Grammarian.Battle.UI.UIMirrorDocument>("mirrorDocument", c, false);
            var background = Add<Grammarian.Battle.UI.BattleBackground>("background", c);
            // One background child per office, named after its display name, in officeData order.
            Set(background, "m_backgrounds", OfficeSettings.Instance.officeData.Select(o => Obj(o.displayName, background.transform).transform).ToList());
            Engine.FillPending();

            // The dialog, briefing panel and tutorial live on the manager and come from the fill.
            DialogPanel(Get<UIDialog>(manager, "m_UIDialog"));
            ComboPanel(combo);
            BriefingPanel(Get<UIBriefing>(manager, "m_briefingUI"));
            TutorialPages(Get<CanvasTutorial>(manager, "m_tutorialPrefab"));
            // The progress bar starts at 0.5, halfway.
            Get<Image>(progress, "m_progressBar").fillAmount = 0.5f;
            foreach (var score in progress.GetComponentsInChildren<Grammarian.Battle.UI.UIScoreText>())
                Get<TMP_Text>(score, "m_addScorePrefab").gameObject.AddComponent<Grammarian.DeactivateTimer>().duration = 1.5f;
            var topDim = Get<UIDim>(manager, "m_topDim");
            // Cancel or a click on the top dim closes the briefing through the manager.
            topDim.backAction = Action(RewiredConsts.Action.Cancel);
            topDim.onBack.AddPersistentListener(manager, nameof(Grammarian.Battle.Gameplay.BattleManager.CloseBriefing));
            // Each document button first moves the manager to the other document, then refreshes
            // the index text, and gets a controller shortcut.
            Shortcut(Button(bottom, "previousDocumentButton", "Previous document", On(manager, nameof(Grammarian.Battle.Gameplay.BattleManager.PreviousDocument)), On(indexText, nameof(Grammarian.Battle.UI.DocumentIndexText.UpdateUI))), RewiredConsts.Action.Command_Left);
            Shortcut(Button(bottom, "nextDocumentButton", "Next document", On(manager, nameof(Grammarian.Battle.Gameplay.BattleManager.NextDocument)), On(indexText, nameof(Grammarian.Battle.UI.DocumentIndexText.UpdateUI))), RewiredConsts.Action.Command_Right);
            // Continue on the level-complete panel calls its Continue method; the button's delay
            // is 1 second.
            Button(Get<Button>(lvComplete, "m_continueButton").transform.parent, "m_continueButton", "Continue", On(lvComplete, nameof(Grammarian.Battle.UI.UILvComplete.Continue)));
            Set(lvComplete, "m_buttonDelay", 1f);
            // The win and lose titles each get a 'text' label.
            Label(Get<RectTransform>(lvComplete, "m_winTitle"), "text", "You win!");
            Label(Get<RectTransform>(lvComplete, "m_loseTitle"), "text", "You lose...");
        }

        // ------------------------------------------------------------------ tools for the game's authors (run with --editor)

        /// <summary>The render check: opens each document of DocumentAssets in the first office scene and writes its error log.</summary>
        static void DocDebugger()
        {
            SceneCamera();
            var debugger = Add<Grammarian.Debugger.DocDebugger>("DocDebugger", null);
            // The editor's reference to the office scene asset, of which the debugger reads the name.
            Set(debugger, "m_officeScene", new Object { name = OfficeSettings.Instance.officeData[0].sceneName });
            // The debugger writes its log to a relative path and runs with a time scale of 10.
            Set(debugger, "m_outputLogPath", "DocDebugger/error_log.json");
            Set(debugger, "m_timeScale", 10f);
        }

        /// <summary>The small tools: an avatar, the export parser, a text that reports the word clicked and the font width generator.</summary>
        static void AuthorTools()
        {
            SceneCamera();
            Transform c = Canvas("CanvasTools").transform;
            var avatar = Add<AvaTest>("avatar", c);
            (avatar.nameSeed, avatar.gender, avatar.useSeed) = ("Dana Hart", Gender.Female, true);
            // The parser's source is a small export of two entries, each with an id and a chapter.
            Add<TesParsing>("parsing", c).source = "{\"cloze_consequential_export\":[{\"id\":1,\"chapter\":\"1.2\"},{\"id\":2,\"chapter\":\"2.1\"}]}";
            var sample = Label(c, "sample", "Click any word of this line.");
            ((RectTransform)sample.transform).sizeDelta = new Vector2(900, 100);
            // The sample line gets an InteractableText so its words can be clicked.
            sample.gameObject.AddComponent<InteractableText>();
            var testEvent = Add<TestEvent>("testEvent", c);
            var generator = Label(c, "fontGenerator", "");
            generator.fontSize = 40;
            // The font generator works on a 40-point label.
            generator.gameObject.AddComponent<FontAssetsGenerator>();
            Engine.FillPending();
            // Added after the fill: clicking a word of the sample calls TestEvent.DebugInfo.
            sample.GetComponent<InteractableText>().onClick.AddPersistentListener(testEvent, nameof(TestEvent.DebugInfo));
        }
    }
}
