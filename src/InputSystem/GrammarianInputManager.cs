/*
 * Keeps one persistent input hub that switches the UI between the hardware mouse and a
 * joystick-driven virtual pointer, and exposes a per-frame snapshot of pointer position and button
 * edges in the static MouseState. Once Rewired is ready and a CanvasPlayer exists, the
 * initialization coroutine subscribes to input events from player 0 and the system player.
 * Joystick activity adds the PlayerMouse as a UI input source and shows the virtual pointer; mouse
 * activity removes it and shows the hardware cursor. Update reads whichever pointer is active,
 * derives down and up edges from the held flags pushed in by UpdatePointer and UpdateMouseButtons,
 * and rescales pointer speed when the screen size changes. Controller hardware names pick which
 * glyph font the icon settings use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grammarian.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;

namespace Grammarian.InputSystem
{
    public class GrammarianInputManager : PersistentObject<GrammarianInputManager>
    {
        /// <summary>
        /// Snapshot of pointer state refreshed once per frame by Update. The position must be set
        /// before the buttons so each button measures drag distance against this frame's position.
        /// </summary>
        public class MouseData
        {
            public Vector2 screenPosition;

            public MouseButtonData leftButton = new MouseButtonData();
            public MouseButtonData rightButton = new MouseButtonData();

            public void UpdateScreenPosition(Vector2 position)
            {
                screenPosition = position;
            }

            public void UpdateLeftButton(bool isDown, bool isPressed, bool isUp)
            {
                leftButton.Update(isDown, isPressed, isUp, screenPosition);
            }

            public void UpdateRightButton(bool isDown, bool isPressed, bool isUp)
            {
                rightButton.Update(isDown, isPressed, isUp, screenPosition);
            }
        }

        /// <summary>
        /// Per-button flags for the current frame: isDown and isUp are one-frame edges, isPressed
        /// is the held state, and isDragged turns true once the pointer has moved far enough while
        /// held.
        /// </summary>
        public class MouseButtonData
        {
            public bool isDown;
            public bool isPressed;
            public bool isUp;
            public bool isDragged;
            private Vector2 m_startPos = Vector2.zero;

            private const int M_DRAG_MIN_DELTA = 2;

            public void Update(bool isDown, bool isPressed, bool isUp, Vector2 screenPosition)
            {
                this.isDown = isDown;
                this.isPressed = isPressed;
                this.isUp = isUp;

                // A fresh press anchors the drag start at the current position and clears any drag
                // left from the previous press.
                if (isDown)
                {
                    isDragged = false;
                    m_startPos = screenPosition;
                }

                // Releasing also clears the drag, so isDragged is false on the frame isUp is
                // reported even if the pointer moved.
                if (isUp)
                {
                    isDragged = false;
                    m_startPos = screenPosition;
                }

                // Only a distance strictly greater than M_DRAG_MIN_DELTA counts. With the anchor
                // at (100,100), (102,100) is distance 2 and not a drag, while (103,100) is. Once
                // set, it stays true until the next down or up.
                if (isPressed && Vector2.Distance(m_startPos, screenPosition) > M_DRAG_MIN_DELTA)
                {
                    isDragged = true;
                }
            }
        }

        /// <summary>
        /// True while the virtual pointer object is active in the hierarchy; refreshed each frame
        /// in Update.
        /// </summary>
        public static bool UsingVirtualMouse { get; private set; }

        public static MouseData MouseState { get; private set; } = new MouseData();

        #region public properties
        public InputManager InputManager { get { return m_inputManager; } }
        public RewiredStandaloneInputModule InputModule { get { return m_inputModule; } }
        public UIMousePointer UIPointer { get { return m_pointerUI; } }

        #endregion

        #region private fields
        [SerializeField]
        private InputManager m_inputManager;

        [SerializeField]
        private RewiredStandaloneInputModule m_inputModule;

        [SerializeField]
        private UIMousePointer m_pointerUI;

        [SerializeField]
        private Rewired.Components.PlayerMouse m_mouse;

        /// <summary>
        /// Screen size last used to compute pointer speed; Update compares against it so speed is
        /// recomputed only on a resize.
        /// </summary>
        Vector2Int m_currentScreen = Vector2Int.zero;

        /// <summary>
        /// Set in OnEnable before the initialization coroutine starts, which keeps a later enable
        /// from starting a second coroutine.
        /// </summary>
        bool m_isInitialized;
        /// <summary>
        /// Held states of the virtual pointer buttons, written by UpdateMouseButtons and turned
        /// into edges in Update.
        /// </summary>
        bool m_lMousePressed;
        bool m_rMousePressed;

        [SerializeField]
        private Plawius.ControllerIcons m_fontSettings;

        [SerializeField]
        private TMP_FontAsset m_defaultFont;

        [SerializeField]
        private TMP_FontAsset m_xboxFont;

        [SerializeField]
        private TMP_FontAsset m_playStationFont;

        [SerializeField]
        private TMP_FontAsset m_nintendoSwitchFont;

        /// <summary>
        /// Hardware name of the controller whose font was last applied. It is empty until a
        /// joystick is first detected and lets InitializeFonts skip a controller it has already
        /// handled.
        /// </summary>
        string m_currentFont = "";
        #endregion

        #region controller logo detection
        /// <summary>
        /// Lower-case substrings that GetControllerFont matches against lower-cased controller
        /// hardware names.
        /// </summary>
        private static readonly List<string> M_XINPUT_NAMES = new List<string>()
        {
            "xbox",
            "xinput",
        };

        private static readonly List<string> M_PLAYSTATION_NAMES = new List<string>()
        {
            "playstation",
            "ps4",
            "ps5",
            "ps3",
            "ps2",
            "sony",
        };

        private static readonly List<string> M_NINTENDO_NAMES = new List<string>()
        {
            "nintendo",
            "switch",
        };
        #endregion

        /// <summary>
        /// Virtual pointer position pushed in by UpdatePointer; it is static, so every instance
        /// shares it.
        /// </summary>
        private static Vector2 m_pointerPosition;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Only the instance the persistent-object base reports as current continues; other
            // copies return without initializing.
            if (!IsCurrentObject())
            {
                return;
            }

            if (!m_isInitialized)
            {
                m_isInitialized = true;
                StartCoroutine(IE_Initialize());
            }
        }

        private IEnumerator IE_Initialize()
        {
            // Waits frame by frame until a CanvasPlayer is active and Rewired is ready, since the
            // subscriptions and player lookups below need both.
            while (
                CanvasPlayer.GetActiveObject() == null ||
                !ReInput.isReady)
            {
                yield return null;
            }

            m_isInitialized = true;

            // hide pointer on mobile platforms
            if (Application.isMobilePlatform)
            {
                m_pointerUI.gameObject.SetActive(false);
                Cursor.visible = false;

                // On mobile the coroutine stops here, so no input events are subscribed, no font
                // is chosen and pointer speed keeps its configured value.
                yield break;
            }

            InitializeEvents();
            InitializeFonts(ReInput.players.GetPlayer(0));

            m_currentScreen = new Vector2Int(Screen.width, Screen.height);
            m_mouse.pointerSpeed = GetPointerSpeed(m_currentScreen);
        }

        private void InitializeEvents()
        {
            // Player 0 axis or button activity counts as joystick use and system-player activity
            // as mouse use; the handler that runs last decides which pointer is shown.
            ReInput.players.GetPlayer(0).AddInputEventDelegate(OnJoystickPlayerActive, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive);
            ReInput.players.GetPlayer(0).AddInputEventDelegate(OnJoystickPlayerActive, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
            ReInput.players.GetSystemPlayer().AddInputEventDelegate(OnMousePlayerActive, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive);
            ReInput.players.GetSystemPlayer().AddInputEventDelegate(OnMousePlayerActive, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
            // A newly plugged controller refreshes the glyph font without waiting for input from
            // it.
            ReInput.players.GetPlayer(0).controllers.ControllerAddedEvent += OnControllerPlugged;
        }

        private void Update()
        {
            if (!ReInput.isReady)
            {
                return;
            }

            // don't update yet if we're still initializing
            if (!m_isInitialized)
            {
                return;
            }

            // Read from the pointer object's visibility, so it follows whatever the joystick and
            // mouse handlers last toggled.
            UsingVirtualMouse = m_pointerUI.gameObject.activeInHierarchy;

            // update virtual mouse
            MouseState.UpdateScreenPosition(UsingVirtualMouse ? m_pointerPosition : (Vector2)Input.mousePosition);

            // Edges come from comparing last frame's isPressed with the new held flag. False to
            // true gives isDown for one frame, and true to false gives isUp for one frame.
            MouseState.UpdateLeftButton(
                !MouseState.leftButton.isPressed && m_lMousePressed,
                m_lMousePressed,
                MouseState.leftButton.isPressed && !m_lMousePressed);

            MouseState.UpdateRightButton(
                !MouseState.rightButton.isPressed && m_rMousePressed,
                m_rMousePressed,
                MouseState.rightButton.isPressed && !m_rMousePressed);

            // make sure mouse is hidden if we're using joystick
            if (UsingVirtualMouse && Cursor.visible)
            {
                Cursor.visible = false;
            }

            // update pointer speed dynamically based on screen size
            if (Screen.width != m_currentScreen.x ||
                Screen.height != m_currentScreen.y)
            {
                // Example: resizing to 1920x1080 gives a speed of 1920 / 1024 = 1.875.
                m_currentScreen = new Vector2Int(Screen.width, Screen.height);
                m_mouse.pointerSpeed = GetPointerSpeed(m_currentScreen);
            }
        }

        private void OnJoystickPlayerActive(InputActionEventData eventData)
        {
            try
            {
                InitializeFonts(eventData.player);

                // Removing before adding means repeated joystick events re-add the same source
                // rather than stacking registrations.
                m_inputModule.RemoveMouseInputSource(m_mouse);
                m_inputModule.AddMouseInputSource(m_mouse);

                m_pointerUI.gameObject.SetActive(true);
                Cursor.visible = false;
            }
            catch (System.Exception ex)
            {
                Debug.Log("error: " + ex);
            }
        }

        private void OnMousePlayerActive(InputActionEventData eventData)
        {
            try
            {
                // Detaching the PlayerMouse leaves the hardware mouse driving the UI input module.
                m_inputModule.RemoveMouseInputSource(m_mouse);

                m_pointerUI.gameObject.SetActive(false);
                Cursor.visible = true;
            }
            catch (System.Exception ex)
            {
                Debug.Log("error: " + ex);
            }
        }

        /// <summary>
        /// Stores the position that Update reports in MouseState while the virtual pointer is
        /// active.
        /// </summary>
        public void UpdatePointer(Vector2 screenPosition)
        {
            m_pointerPosition = screenPosition;
        }

        /// <summary>
        /// buttonId: 2 = left mouse, 3 = right mouse
        /// </summary>
        public void UpdateMouseButtons(int buttonID, bool state)
        {
            // Each call overwrites both flags, so a call for one button sets the other to
            // released, and any other buttonID releases both.
            m_lMousePressed = (buttonID == 2) && state;
            m_rMousePressed = (buttonID == 3) && state;
        }

        /// <summary>
        /// Moves the Rewired PlayerMouse itself, unlike UpdatePointer, which only records a
        /// position for MouseState.
        /// </summary>
        public void SetPointerPosition(Vector2 screenPosition)
        {
            m_mouse.screenPosition = screenPosition;
        }

        private void OnControllerPlugged(ControllerAssignmentChangedEventArgs args)
        {
            InitializeFonts(args.player);
        }

        private void InitializeFonts(Player player)
        {
            // Console and mobile builds never switch the glyph font.
            if (Application.isConsolePlatform ||
                Application.isMobilePlatform)
            {
                return;
            }

            string activeController = GetActiveController(player);
            // Skips when no enabled joystick was found (empty name) or when this hardware name
            // already chose the font.
            if (!string.IsNullOrEmpty(activeController) && m_currentFont != activeController)
            {
                TMP_FontAsset activeFont = GetControllerFont(activeController);

                // reset font
                TMP_FontAsset currentFont = m_fontSettings.GetActiveFont();
                // The icon settings are touched only when the mapped font differs from the active
                // one. For example, switching between two Xbox pads maps both to m_xboxFont and
                // changes nothing.
                if (activeFont != currentFont)
                {
                    m_fontSettings.SetActiveFont(null);
                    m_fontSettings.SetActiveFont(activeFont);
                }

                // Recorded even when the font did not change, so the same hardware name is not
                // looked up again.
                m_currentFont = activeController;
            }
        }

        /// <summary>
        /// Returns the hardware name of the first enabled joystick in the player's controller list,
        /// or an empty string when there is none.
        /// </summary>
        private string GetActiveController(Player player)
        {
            foreach (var controller in player.controllers.Controllers)
            {
                if (controller == null)
                {
                    continue;
                }

                if (controller.type == ControllerType.Joystick && controller.enabled)
                {
                    return controller.hardwareName;
                }
            }

            return "";
        }

        private TMP_FontAsset GetControllerFont(string controllerName)
        {
            // Checked in the order Nintendo, PlayStation, Xbox, so a name matching several lists
            // takes the first. A name such as "Wireless Controller" matches none and gets the
            // default font.
            string lowerControllerName = controllerName.ToLower();

            if (ContainString(lowerControllerName, M_NINTENDO_NAMES))
            {
                return m_nintendoSwitchFont;
            }

            if (ContainString(lowerControllerName, M_PLAYSTATION_NAMES))
            {
                return m_playStationFont;
            }

            if (ContainString(lowerControllerName, M_XINPUT_NAMES))
            {
                return m_xboxFont;
            }

            return m_defaultFont;
        }

        /// <summary>
        /// Plain substring test, so "ps4" also matches inside longer names; the caller lower-cases
        /// the target to match the lower-case patterns.
        /// </summary>
        private bool ContainString(string target, List<string> patterns)
        {
            foreach (var pattern in patterns)
            {
                if (target.Contains(pattern))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scales pointer speed with the larger screen side in units of 1024, never going below 1:
        /// 1280x720 gives 1.25, and 800x600 gives max(1, 0.78) = 1.
        /// </summary>
        private float GetPointerSpeed(Vector2Int screenSize)
        {
            float greaterValue = Mathf.Max(screenSize.x, screenSize.y);

            return Mathf.Max(1f, greaterValue / 1024f);
        }
    }
}
