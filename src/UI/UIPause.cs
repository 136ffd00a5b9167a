/*
 * Pauses the game. Open records whether the card and smart watch are active and hides them, then
 * records and disables TimeManager. Close restores all three. Close reads what Open stored, so
 * Open must run first. Exiting to the main menu asks yes or no. Yes closes the pause screen, logs
 * the level quit, fades out, loads the main menu scene and pauses the music.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Grammarian.Gameplay;

namespace Grammarian.UI {
    public class UIPause : MonoBehaviour {
        [Header("Sound")]
        public AudioReferer exitToMainMenuConfirmSound;

        private bool m_isTimeEnabled;
        /// <summary>
        /// Rebuilt on each Open. Before the first Open it is null and Close would throw.
        /// </summary>
        private Dictionary<GameObject, bool> m_objectStates;

        public void Open() {
            var canvasPlayer = CanvasPlayer.GetActiveObject();
            var timeManager = TimeManager.GetActiveObject();
            
            m_objectStates = new Dictionary<GameObject, bool>();
            m_objectStates.Add(canvasPlayer.cardTransform.gameObject, canvasPlayer.cardTransform.gameObject.activeInHierarchy);
            m_objectStates.Add(canvasPlayer.smartWatchUI.gameObject, canvasPlayer.smartWatchUI.gameObject.activeInHierarchy);
            canvasPlayer.cardTransform.gameObject.SetActive(false);
            canvasPlayer.smartWatchUI.gameObject.SetActive(false);
            
            // The earlier enabled state is kept, so pausing while time is already off does not
            // turn it on at Close.
            m_isTimeEnabled = timeManager.enabled;
            timeManager.enabled = false;
            
            gameObject.SetActive(true);
        }

        public void Close() {
            var canvasPlayer = CanvasPlayer.GetActiveObject();
            var timeManager = TimeManager.GetActiveObject();

            canvasPlayer.cardTransform.gameObject.SetActive(m_objectStates[canvasPlayer.cardTransform.gameObject]);
            canvasPlayer.smartWatchUI.gameObject.SetActive(m_objectStates[canvasPlayer.smartWatchUI.gameObject]);
            timeManager.enabled = m_isTimeEnabled;

            gameObject.SetActive(false);
        }

        public void ToMainMenu() {
            var canvasPlayer = CanvasPlayer.GetActiveObject();

            exitToMainMenuConfirmSound?.Play();

            canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.exitToMainMenu, WindowPopup.ButtonType.YesNo, new UnityAction<WindowPopup.DialogResult>(MainMenuCallback));
        }

        private void MainMenuCallback(WindowPopup.DialogResult result) {
            if (result == WindowPopup.DialogResult.Yes) {
                // Close runs first so the hidden objects and time are restored.
                Close();

                var canvasGameplay = FindObjectOfType<Grammarian.Gameplay.CanvasGameplay>();
                if (canvasGameplay != null) {
                    AnalyticsManager.LevelQuit(canvasGameplay.stageID, 0);
                }

                CanvasFader.FaderEvent returnEvent = new CanvasFader.FaderEvent();
                // The scene load is deferred until the fader raises this event.
                returnEvent.AddListener(() => {
                    SceneManager.LoadScene(GameplaySettings.Instance.mainMenuScene);
                });
                CanvasFader.Instance.Show(returnEvent, null);

                MusicManager musicManager = PlayerManager.GetActiveObject().GetComponent<MusicManager>();
                if (musicManager != null) musicManager.Pause();
            }
        }

        public static bool CanPause() {
            // Pausing is blocked while a tutorial is open or any dim overlay is active. A null dim
            // list counts as none.
            return !CanvasTutorial.IsOpened && (UIDim.ActiveObjects == null || !(UIDim.ActiveObjects.Count > 0));
        }
    }
}
