/*
 * Shows the game clock and pause state of the active TimeManager. On enable it paints the current
 * time and subscribes to tick, pause and unpause events. On destroy it unsubscribes from whichever
 * TimeManager is active at that point.
 */
using UnityEngine;
using TMPro;

namespace Grammarian.UI {
    public class UIGameTime : MonoBehaviour {
        public TMP_Text clockText;
        public TMP_Text amPMText;
        public Transform pauseIndicator1;
        public Transform pauseIndicator2;

        /// <summary>
        /// Handlers stay attached while the object is disabled. The stored ID stops a re-enable
        /// against the same manager from adding them twice.
        /// </summary>
        private int m_timeManagerInstanceID;

        private void OnEnable() {
            AddListener();
        }

        private void OnDestroy() {
            RemoveListener();
        }

        private void AddListener() {
            var timeManager = Gameplay.TimeManager.GetActiveObject();

            if (timeManager != null && timeManager.GetInstanceID() != m_timeManagerInstanceID) {
                // The clock is painted right away, so it is correct before the first tick.
                RepaintUI(timeManager);

                timeManager.OnTicking += RepaintUI;
                timeManager.OnPause += EnableIndicator;
                timeManager.OnUnpause += DisableIndicator;
                m_timeManagerInstanceID = timeManager.GetInstanceID();
            }
        }

        private void RemoveListener() {
            var timeManager = Gameplay.TimeManager.GetActiveObject();

            if (timeManager != null) {
                timeManager.OnTicking -= RepaintUI;
                timeManager.OnPause -= EnableIndicator;
                timeManager.OnUnpause -= DisableIndicator;
            }
        }

        private void RepaintUI(Gameplay.TimeManager timeManager) {
            clockText.text = Gameplay.TimeManager.GetDisplayTime(timeManager.Time);
            amPMText.text = Gameplay.TimeManager.GetDisplayAMPM(timeManager.Time);
        }

        void EnableIndicator(Gameplay.TimeManager timeManager) {
            // Any exception while toggling, such as one from a destroyed indicator, is ignored.
            try {
                pauseIndicator1.gameObject.SetActive(true);
                pauseIndicator2.gameObject.SetActive(true);
            } catch { }
        }

        void DisableIndicator(Gameplay.TimeManager timeManager) {
            try {
                pauseIndicator1.gameObject.SetActive(false);
                pauseIndicator2.gameObject.SetActive(false);
            } catch { }
        }
    }
}
