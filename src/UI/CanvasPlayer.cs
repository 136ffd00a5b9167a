/*
 * Runs the player's HUD canvas: it holds the HUD windows and buttons, spawns pooled feedback
 * effects and shows two tooltips. Each effect type has its own pool. GrabFX reuses an inactive
 * entry or creates a new hidden child of this canvas, and SpawnFX then places and activates it.
 * Both tooltips share one coroutine slot, so a new request cancels any tooltip still waiting to
 * appear. When another instance is already current, OnEnable copies this canvas's render mode,
 * camera and plane distance onto that instance before the base handling runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Grammarian.Gameplay;

namespace Grammarian.UI {
    public class CanvasPlayer : PersistentObject<CanvasPlayer> {
        public enum GameplayTooltipType {
            Wrong,
            WornOut
        }

        public enum FXType {
            Correct,
            Stamina,
            Mood
        }

        [Header("Assets")]
        public TooltipAssets tooltipAssets;
        public Transform correctEffect;
        public Transform moodEffect;
        public Transform staminaEffect;

        [Header("Components")]
        public WindowPopup popupWindow;
        public UIReminderWindow reminderWindow;
        public UIInventory inventoryUI;
        public UIMusicPlayer musicPlayer;
        public UIMusicNotif musicNotif;
        public UIPause pauseUI;
        public UISmartWatch smartWatchUI;
        public Transform cardTransform;
        public Transform tooltipGameplay;
        public Transform tooltipReview;
        public Transform slowmoFX;
        public Button bagButton;
        public Button musicButton;
        public Button shopButton;
        public Button exitButton;
        public Button doneButton;
        public Button sleepButton;
        public Button pauseButton;

        /// <summary>
        /// One pool per FXType, filled lazily by GrabFX. This class never deactivates an entry
        /// after SpawnFX, so an entry becomes free only once something else turns it off.
        /// </summary>
        private List<Transform> m_correctFXs;
        private List<Transform> m_moodFXs;
        private List<Transform> m_staminaFXs;

        private Canvas m_canvas;
        public Canvas Canvas => m_canvas;
        private Coroutine m_tooltipCoroutine;

        private void Awake() {
            m_correctFXs = new List<Transform>();
            m_moodFXs = new List<Transform>();
            m_staminaFXs = new List<Transform>();

            m_canvas = GetComponent<Canvas>();

            MusicManager musicManager = FindObjectOfType<MusicManager>();
            musicNotif.Initialize(musicManager);
        }

        protected override void OnEnable() {
            // A second CanvasPlayer hands its camera setup to the current one. The current
            // instance then renders with this scene's camera, render mode and distance.
            if (m_currentObject != null && m_currentObject != this) {
                m_currentObject.m_canvas.renderMode = m_canvas.renderMode;
                m_currentObject.m_canvas.worldCamera = m_canvas.worldCamera;
                m_currentObject.m_canvas.planeDistance = m_canvas.planeDistance;
            }

            base.OnEnable();
        }

        /// <summary>
        /// The z passed to ScreenToWorldPoint is the distance in front of the camera. For example,
        /// a canvas at z 0 and a camera at z -10 give 10. This needs a world camera on the canvas.
        /// </summary>
        public Vector3 GetWorldPosition(Vector2 screenPosition) {
            var screenPosTemp = new Vector3(screenPosition.x, screenPosition.y, transform.position.z - m_canvas.worldCamera.transform.position.z);
            return m_canvas.worldCamera.ScreenToWorldPoint(screenPosTemp);
        }

        public void SpawnFX(Vector3 relativePosition, FXType fXType) {
            Transform fx = GrabFX(fXType);

            // The argument is applied as a world position, not as an offset.
            fx.position = relativePosition;
            fx.gameObject.SetActive(true);
        }

        private Transform GrabFX(FXType fXType) {
            // The switch covers every FXType value, so this empty list is always replaced by one
            // of the pools.
            var effectList = new List<Transform>();

            switch (fXType) {
                case FXType.Correct:
                    effectList = m_correctFXs;
                    break;

                case FXType.Stamina:
                    effectList = m_staminaFXs;
                    break;

                case FXType.Mood:
                    effectList = m_moodFXs;
                    break;
            }

            // The first entry that is inactive in the hierarchy is reused.
            Transform result = effectList.Find(x => !x.gameObject.activeInHierarchy);

            // No free entry means the pool grows by one. There is no upper limit.
            if (result == null) {
                switch (fXType) {
                    case FXType.Correct:
                        result = InstantiateFX(correctEffect);
                        break;

                    case FXType.Stamina:
                        result = InstantiateFX(staminaEffect);
                        break;

                    case FXType.Mood:
                        result = InstantiateFX(moodEffect);
                        break;
                }

                effectList.Add(result);
            }

            return result;
        }

        private Transform InstantiateFX(Transform prefab) {
            Transform result = Instantiate(prefab, transform);
            // The new entry starts hidden, so SpawnFX can position it before activating it.
            result.gameObject.SetActive(false);

            return result;
        }

        public void ShowGameplayTooltip(Vector3 worldPosition, GameplayTooltipType tooltipType) {
            if (m_tooltipCoroutine != null) StopCoroutine(m_tooltipCoroutine);

            // WornOut picks the worn-out message, and any other type picks the wrong-answer
            // message.
            m_tooltipCoroutine = StartCoroutine(IE_GameplayTooltip(worldPosition, tooltipType == GameplayTooltipType.WornOut ? tooltipAssets.GetWornOutMessage() : tooltipAssets.GetWrongMessage()));
        }

        private IEnumerator IE_GameplayTooltip(Vector3 position, string message) {
            // The tooltip is hidden and shown again a frame later, so a tooltip already on screen
            // is disabled and re-enabled rather than simply moved.
            tooltipGameplay.gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();

            tooltipGameplay.GetComponentInChildren<TMP_Text>(true).text = message;
            tooltipGameplay.transform.position = position;
            tooltipGameplay.gameObject.SetActive(true);

            // The slot is cleared so a later call does not try to stop a finished coroutine.
            m_tooltipCoroutine = null;
        }

        public void ShowReviewTooltip(Vector3 worldPosition, string message) {
            // This uses the same slot as the gameplay tooltip, so either call cancels the other's
            // pending show. A tooltip that is already visible stays up.
            if (m_tooltipCoroutine != null) StopCoroutine(m_tooltipCoroutine);

            m_tooltipCoroutine = StartCoroutine(IE_ReviewTooltip(worldPosition, message));
        }

        private IEnumerator IE_ReviewTooltip(Vector3 position, string message) {
            tooltipReview.gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();

            tooltipReview.GetComponentInChildren<TMP_Text>(true).text = message;
            tooltipReview.transform.position = position;
            tooltipReview.gameObject.SetActive(true);

            m_tooltipCoroutine = null;
        }
    }
}
