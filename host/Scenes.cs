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
        public static void Register()
        {
            GameplaySettings settings = GameplaySettings.Instance;
            SceneManager.Register(settings.mainMenuScene, MainMenu);
            SceneManager.Register(settings.introScene, Intro);
            SceneManager.Register(settings.creditsScene, Credits);
            foreach (ApartmentSettings.Data apartment in ApartmentSettings.Instance.data)
                SceneManager.Register(apartment.sceneName, Apartment);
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
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type c in components) go.AddComponent(c);
            return go;
        }

        static T Add<T>(string name, Transform parent, bool active = true) where T : Component
        {
            GameObject go = Obj(name, parent);
            T c = go.AddComponent<T>();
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
            Button b = parent.Find(name)?.GetComponent<Button>() ?? Add<Button>(name, parent);
            if (label != null) Label(b.transform, "label", label);
            foreach (var l in listeners) b.onClick.AddPersistentListener(l.target, l.method, l.arg);
            return b;
        }

        static (Object, string, object) On(Object target, string method, object arg = null) => (target, method, arg);

        static Canvas Canvas(string name, params Type[] components)
        {
            GameObject go = Obj(name, null, new[] { typeof(Canvas), typeof(GraphicRaycaster) }.Concat(components).ToArray());
            return go.GetComponent<Canvas>();
        }

        static RewiredPlayerAction Action(int actionId) => new RewiredPlayerAction { playerID = RewiredConsts.Player.Player0, actionID = actionId };

        // ------------------------------------------------------------------ boot objects

        /// <summary>The persistent objects every scene finds: player, managers, input, API and the player canvas.</summary>
        public static void BuildBoot()
        {
            Engine.Build(() =>
            {
                GameObject camera = Obj("Main Camera", null, typeof(Camera));
                camera.tag = "MainCamera";
                Object.DontDestroyOnLoad(camera);

                GameObject player = Obj("Player", null, typeof(PlayerManager), typeof(MusicManager), typeof(AudioManager));
                player.GetComponent<PlayerManager>().useSaveData = true;
                MusicManager music = player.GetComponent<MusicManager>();
                music.fadeDuration = 1f;
                music.audioSources = new List<AudioSource> { Add<AudioSource>("musicSourceA", player.transform), Add<AudioSource>("musicSourceB", player.transform) };
                foreach (AudioSource s in music.audioSources) s.playOnAwake = false;

                Add<TimeManager>("TimeManager", null);
                Add<GraphicManager>("GraphicManager", null);
                Obj("InputSystem", null, typeof(InputManager), typeof(EventSystem), typeof(RewiredStandaloneInputModule), typeof(GrammarianInputManager));
                Add<RuntimeBrirelinAPI>("RuntimeBrirelinAPI", null);

                Canvas canvas = Canvas("CanvasPlayer", typeof(CanvasPlayer));
                Transform c = canvas.transform;
                Add<WindowPopup>("popupWindow", c, false);
                Add<UIReminderWindow>("reminderWindow", c, false);
                Add<UIInventory>("inventoryUI", c, false);
                Add<UIMusicPlayer>("musicPlayer", c, false);
                var notif = Add<UIMusicNotif>("musicNotif", c, false);
                foreach (string id in new[] { "Show", "Hide" })
                {
                    var anim = notif.gameObject.AddComponent<DG.Tweening.DOTweenAnimation>();
                    anim.id = id;
                    anim.animationType = DG.Tweening.DOTweenAnimationType.LocalMove;
                    anim.endValueV3 = id == "Show" ? Vector3.zero : new Vector3(0, 200, 0);
                    anim.autoPlay = false;
                    if (id == "Hide") anim.onComplete.AddPersistentListener(notif.gameObject, nameof(GameObject.SetActive), false);
                }
                Add<UIPause>("pauseUI", c, false);
                Add<UISmartWatch>("smartWatchUI", c, false);
                Add<UIMousePointer>("pointer", c, false);
                Engine.FillPending();

                var cp = canvas.GetComponent<CanvasPlayer>();
                foreach (Transform fx in new[] { cp.correctEffect, cp.moodEffect, cp.staminaEffect, cp.tooltipGameplay, cp.tooltipReview, cp.slowmoFX, cp.cardTransform })
                    fx.gameObject.SetActive(false);
                Button(cp.popupWindow.transform, "okButton", "OK");
                Button(cp.popupWindow.transform, "yesButton", "Yes");
                Button(cp.popupWindow.transform, "noButton", "No");
                Button(cp.pauseUI.transform, "resumeButton", "Resume", On(cp.pauseUI, nameof(UIPause.Close)));
                Button(cp.pauseUI.transform, "mainMenuButton", "Main menu", On(cp.pauseUI, nameof(UIPause.ToMainMenu)));
            });
        }

        // ------------------------------------------------------------------ main menu

        static void MainMenu()
        {
            Canvas canvas = Canvas("CanvasMainMenu", typeof(CanvasMainMenu));
            Transform c = canvas.transform;
            var mainMenu = Add<UIMainMenu>("uiMainMenu", c);
            Label(mainMenu.transform, "title", "Grammarian");
            Add<VersionText>("versionText", c);
            Add<TestModeTag>("testModeTag", c);
            var newGame = Add<UINewGame>("uiNewGame", c, false);
            var settings = Add<UISettings>("uiSettings", c, false);
            Add<UIRatingWindow>("uiRating", c, false);
            var bgm = Add<AudioSource>("bgmSource", c);
            bgm.playOnAwake = false;
            bgm.loop = true;
            bgm.clip = Resources.Load<AudioClip>("Music/Menu");
            Engine.FillPending();

            var menu = canvas.GetComponent<CanvasMainMenu>();
            menu.uiDownload.gameObject.SetActive(false);
            Label(menu.uiDownload, "message", "Downloading documents...");
            Button(mainMenu.transform, "newGameButton", "New game", On(menu, nameof(CanvasMainMenu.ToNewGame)));
            Button(mainMenu.transform, "continueButton", "Continue", On(menu, nameof(CanvasMainMenu.ContinueGame)));
            Button(mainMenu.transform, "settingsButton", "Settings", On(settings, nameof(UISettings.Show)));
            Button(mainMenu.transform, "creditsButton", "Credits", On(menu, nameof(CanvasMainMenu.ShowCredit)));
            Button(mainMenu.transform, "quitButton", "Quit", On(mainMenu, nameof(UIMainMenu.ExitGame)));

            newGame.backKey = KeyCode.Escape;
            Label(newGame.transform, "title", "Who are you?");
            Button(newGame.maleSelectionObj, "maleButton", "Male", On(newGame, nameof(UINewGame.SelectMaleCharacter)));
            Button(newGame.femaleSelectionObj, "femaleButton", "Female", On(newGame, nameof(UINewGame.SelectFemaleCharacter)));
            foreach (var (nameObj, prefix) in new[] { (newGame.maleNameObj, "male"), (newGame.femaleNameObj, "female") })
            {
                var field = Add<TMP_InputField>(prefix + "NameField", nameObj);
                field.characterLimit = 12;
                Button(nameObj, prefix + "CreateButton", "Create",
                    On(newGame, nameof(UINewGame.CreateNewCharacter), field),
                    On(menu, nameof(CanvasMainMenu.PlayNewGame)));
            }
            Button(newGame.transform, "backButton", "Back", On(newGame, nameof(UINewGame.Back)));

            SettingsPanel(settings);
        }

        /// <summary>The settings panel: dropdowns in their rows (the code hides a row through the dropdown's parent), sliders and buttons.</summary>
        static void SettingsPanel(UISettings settings)
        {
            Transform s = settings.transform;
            Label(s, "title", "Settings");
            foreach (var (field, options) in new[] { ("resolutionDropdown", new string[0]), ("graphicModeDropdown", new[] { "Fullscreen", "Windowed" }), ("textModeDropdown", new[] { "Normal", "Larger", "Gigantic" }) })
            {
                TMP_Dropdown d = (TMP_Dropdown)typeof(UISettings).GetField(field).GetValue(settings);
                Transform row = Obj(field.Replace("Dropdown", "Row"), s).transform;
                d.transform.SetParent(row, false);
                d.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
                d.captionText = Add<TextMeshProUGUI>("caption", d.transform);
                d.template = Add<RectTransform>("Template", d.transform, false);
            }
            settings.masterSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateMasterVolume));
            settings.musicSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateMusicVolume));
            settings.sfxSlider.onValueChanged.AddPersistentListener(settings, nameof(UISettings.UpdateSFXVolume));
            Button(s, "saveButton", "Save", On(settings, nameof(UISettings.UpdateSaveGame)), On(settings, nameof(UISettings.Close)));
            Button(s, "closeButton", "Close", On(settings, nameof(UISettings.Close)));
        }

        // ------------------------------------------------------------------ cutscenes and credits

        static void Intro()
        {
            Canvas canvas = Canvas("CanvasIntro", typeof(CanvasCutscene));
            Label(canvas.transform, "page", "Your first day at the office starts tomorrow. Rest well.");
            Engine.FillPending();
            var cutscene = canvas.GetComponent<CanvasCutscene>();
            cutscene.cutsceneDuration = 6f;
            cutscene.buttonDuration = 3f;
            cutscene.bgmDelay = 0.5f;
            cutscene.bgmFadeInDuration = 1f;
            cutscene.bgmFadeOutDuration = 1f;
            cutscene.skipKey = KeyCode.Escape;
            cutscene.skipAction = Action(RewiredConsts.Action.Submit);
            Button(cutscene.skipButton, "skipButton", "Skip", On(cutscene, nameof(CanvasCutscene.Skip)));
            cutscene.onCompleted.AddPersistentListener(cutscene, nameof(CanvasCutscene.GoToScene), ApartmentSettings.Instance.GetCurrentApartmentData().sceneName);
        }

        static void Credits()
        {
            Canvas canvas = Canvas("CanvasCredits", typeof(UICredit));
            Engine.FillPending();
            var credits = canvas.GetComponent<UICredit>();
            credits.speed = 100f;
            credits.backAction = Action(RewiredConsts.Action.Cancel);
            credits.movingCreditRect.content = Add<RectTransform>("content", credits.movingCreditRect.transform);
            Label(credits.movingCreditRect.content, "credit", "Grammarian | Writing, design and code by the Grammarian team | Thanks for playing");
            Button(canvas.transform, "backButton", "Back", On(credits, nameof(UICredit.Back)));
        }

        // ------------------------------------------------------------------ apartment

        static void Apartment()
        {
            Obj("Apartment", null);
        }
    }
}
