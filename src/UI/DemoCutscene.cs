/*
 * Shows a fixed-length closing screen. On start it pauses the persistent music, hides the player
 * canvas controls and the exit button, waits stayDuration, then shows the button and allows
 * ToMainMenu. ToMainMenu fades out through CanvasFader, loads the main menu when the fade
 * completes, and deletes the savegame.
 */
using Grammarian.Gameplay;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Grammarian.UI
{
    public class DemoCutscene : MonoBehaviour
    {
        public Transform buttonTransform;
        public float stayDuration;

        /// <summary>
        /// False until the wait in Start ends, and false again after the first ToMainMenu, so the
        /// fade and deletion run once.
        /// </summary>
        private bool m_canExit;

        private IEnumerator Start()
        {
            // Initialize
            m_canExit = false;

            // Disable background music
            DisableBGM();

            // Disable other UIs
            DisablePlayerUIs();

            // Disable skip button
            buttonTransform.gameObject.SetActive(false);

            // Show video
            yield return new WaitForSeconds(stayDuration);

            // Enable button
            buttonTransform.gameObject.SetActive(true);

            // Enable click
            m_canExit = true;
        }

        /// <summary>
        /// Does nothing when no persistent PlayerManager is active; DisablePlayerUIs likewise skips
        /// when no player canvas is active.
        /// </summary>
        private void DisableBGM()
        {
            PlayerManager pManager = PersistentObject<PlayerManager>.GetActiveObject();

            if (pManager != null)
            {
                pManager.GetComponent<MusicManager>().Pause();
            }
        }

        private void DisablePlayerUIs()
        {
            CanvasPlayer player = PersistentObject<CanvasPlayer>.GetActiveObject();

            if (player != null)
            {
                player.smartWatchUI.gameObject.SetActive(false);
                player.cardTransform.gameObject.SetActive(false);
                player.bagButton.gameObject.SetActive(false);
                player.exitButton.gameObject.SetActive(false);
                player.doneButton.gameObject.SetActive(false);
                player.musicButton.gameObject.SetActive(false);
                player.shopButton.gameObject.SetActive(false);
                player.sleepButton.gameObject.SetActive(false);
                player.pauseButton.gameObject.SetActive(false);
            }
        }

        public void ToMainMenu()
        {
            if (!m_canExit)
            {
                return;
            }

            m_canExit = false;

            CanvasFader.FaderEvent onComplete = new CanvasFader.FaderEvent();
            onComplete.AddListener(() => SceneManager.LoadScene(GameplaySettings.Instance.mainMenuScene));
            CanvasFader.Instance.Show(onComplete);

            // The savegame is deleted right away, while the fade is still running, not after the
            // scene load.
            CleanSavegame();
        }

        private void CleanSavegame()
        {
            SavegameManager.Instance.DeleteSavegame();
        }
    }
}
