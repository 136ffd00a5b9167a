/*
 * Main menu panel. Each time it is enabled it decides whether Continue can be pressed, and it
 * offers a confirmed quit both from a button and from an exit input action. The input path is
 * blocked while any UIDim overlay is active or the fader is visible, so the exit popup does not
 * open over another dialog or during a transition.
 */
using Grammarian.InputSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIMainMenu : MonoBehaviour
    {
        public UISettings uiSettings;

        public Button continueButton;

        [SerializeField] private RewiredPlayerAction m_exitAction;

        [Header("Sound")] public AudioReferer exitConfirmSound;

        private void OnEnable()
        {
            InitializeContinueButton();
        }

        /// <summary>
        /// Continue needs an existing save and, when test mode is enabled, a true result from test
        /// mode's CanPlay. An exception from either check is swallowed and leaves the button's
        /// interactable state as it was.
        /// </summary>
        private void InitializeContinueButton()
        {
            try
            {
                var hasSaveData = SavegameManager.Instance.Load();
                var isTestModeAccessible =
                    !GameplaySettings.Instance.EnableTestMode || GameplaySettings.Instance.testMode.CanPlay();
                continueButton.interactable = hasSaveData && isTestModeAccessible;
            }
            catch
            {
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void ExitGame()
        {
            var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            exitConfirmSound?.Play();
            canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.exitGame,
                WindowPopup.ButtonType.YesNo,
                ExitCallback);
        }

        private void ExitCallback(WindowPopup.DialogResult result)
        {
            if (result == WindowPopup.DialogResult.Yes)
            {
                Application.Quit();
            }
        }

        private void Update()
        {
            if (m_exitAction.IsButtonDown() && CanExit())
            {
                ExitGame();
            }
        }

        /// <summary>
        /// A null ActiveObjects list counts the same as an empty one.
        /// </summary>
        private bool CanExit()
        {
            var noActiveDims = UIDim.ActiveObjects == null || !(UIDim.ActiveObjects.Count > 0);
            var faderHidden = !CanvasFader.Instance.gameObject.activeInHierarchy;
            return noActiveDims && faderHidden;
        }
    }
}
