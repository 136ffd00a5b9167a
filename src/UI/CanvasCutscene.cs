/*
 * Plays a timed cutscene. On start it pauses the persistent music player, hides the player canvas
 * controls and the skip button, and can fade its own music in and out across the cutscene; when
 * the timer runs out it raises onCompleted. Input in Update opens a short skip window through
 * IE_Button. A skip inside that window stops every coroutine of this component, fades the cutscene
 * music over one second and then raises onCompleted instead. GoToScene and OpenCredits leave
 * through the shared CanvasFader, loading scenes once the fade finishes and stopping the cutscene
 * music at once.
 */
using DG.Tweening;
using Grammarian.Gameplay;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Grammarian.InputSystem;

namespace Grammarian.UI
{
    public class CanvasCutscene : MonoBehaviour
    {
        /// <summary>
        /// Shown only while a skip window is open; hidden again when the window closes or a skip
        /// happens.
        /// </summary>
        public Transform skipButton;

        public AudioSource bgm;
        /// <summary>
        /// Timer length in seconds. Start waits at least one second, and IE_BGM fits its delay and
        /// both fades inside this length.
        /// </summary>
        public float cutsceneDuration;
        public float buttonDuration;
        public float bgmDelay;
        public float bgmFadeInDuration;
        public float bgmFadeOutDuration;

        public KeyCode skipKey;
        public RewiredPlayerAction skipAction;

        public UnityEvent onCompleted;

        /// <summary>
        /// m_canSkip is true only during the accepting part of a skip window. m_alreadySkip latches
        /// after the first successful skip, so later input and Skip calls do nothing.
        /// </summary>
        private bool m_canSkip;
        private bool m_alreadySkip;
        /// <summary>
        /// Handle of the running skip window, kept so a new window can stop the old one.
        /// </summary>
        private Coroutine m_buttonCoroutine;

        private IEnumerator Start()
        {
            // Initialize
            m_canSkip = false;
            m_alreadySkip = false;
            m_buttonCoroutine = null;

            // Disable background music
            DisableBGM();

            // Disable other UIs
            DisablePlayerUIs();

            // Disable skip button
            skipButton.gameObject.SetActive(false);

            // Play BGM
            if (bgm != null)
            {
                StartCoroutine(IE_BGM());
            }

            // A skip stops this wait, so onCompleted comes from the skip alone.
            yield return new WaitForSeconds(Mathf.Max(1f, cutsceneDuration));
            onCompleted?.Invoke();
        }

        public void EnableSkipButton()
        {
            // Each call restarts the window, so every press resets both the 0.25 s lead-in and the
            // full visible time.
            if (m_buttonCoroutine != null)
            {
                StopCoroutine(m_buttonCoroutine);
            }
            
            m_buttonCoroutine = StartCoroutine(IE_Button());
        }

        public void Skip()
        {
            // Ignores calls outside an accepting window and any call after the first skip.
            if (!m_canSkip || m_alreadySkip)
            {
                return;
            }

            m_alreadySkip = true;
            skipButton.gameObject.SetActive(false);
            // Ends the cutscene timer and the music's own fades.
            StopAllCoroutines();

            if (bgm != null)
            {
                // Completion waits for the one-second fade to silence; with no music source it is
                // raised at once.
                bgm.DOFade(0, 1f).OnComplete(() => onCompleted?.Invoke());
            }
            else
            {
                onCompleted?.Invoke();
            }
        }

        private IEnumerator IE_Button()
        {
            skipButton.gameObject.SetActive(true);
            // The button shows at once, but skips are refused for the first 0.25 s of each window.
            float duration = 0.25f;
            yield return new WaitForSeconds(duration);
            m_canSkip = true;
            // Remaining visible time, never under one second: buttonDuration 3 gives 2.75 s more,
            // and buttonDuration 0.5 gives 1 s.
            duration = Mathf.Max(1f, buttonDuration - duration);
            yield return new WaitForSeconds(duration);
            m_canSkip = false;
            skipButton.gameObject.SetActive(false);

            m_buttonCoroutine = null;
        }

        private void Update()
        {
            // Any click or skip input first shows the skip button; a second skip input while it
            // is up skips. Nothing shows it again once skipped.
            if (!m_alreadySkip && (skipAction.IsButtonDown() || Input.GetMouseButtonDown(0)))
            {
                if (m_canSkip && skipAction.IsButtonDown()) Skip();
                else EnableSkipButton();
            }
        }

        public void GoToScene(string sceneName)
        {
            CanvasFader.FaderEvent onComplete = new CanvasFader.FaderEvent();
            onComplete.AddListener(() => SceneManager.LoadScene(sceneName));

            // For gameplay scenes the persistent music resumes with a random track after the load;
            // intro, outro, main menu and credits stay without it.
            if (WillBGMPlayed(sceneName))
            {
                onComplete.AddListener(() => EnableBGM());
            }

            CanvasFader.Instance.Show(onComplete);
            // The cutscene music stops immediately, before the fade completes.
            bgm?.Stop();
        }

        public void OpenCredits()
        {
            CanvasFader.FaderEvent c = new CanvasFader.FaderEvent();
            // The main menu replaces the current scenes first, then credits are loaded additively
            // on top of it.
            c.AddListener(() => SceneManager.LoadScene(GameplaySettings.Instance.mainMenuScene));
            c.AddListener(() => SceneManager.LoadScene(GameplaySettings.Instance.creditsScene, LoadSceneMode.Additive));
            CanvasFader.Instance.Show(c);
            bgm?.Stop();
        }

        private bool WillBGMPlayed(string sceneName)
        {
            // True for any scene name other than the four configured non-gameplay scenes.
            return sceneName != GameplaySettings.Instance.introScene &&
                sceneName != GameplaySettings.Instance.outroScene &&
                sceneName != GameplaySettings.Instance.mainMenuScene &&
                sceneName != GameplaySettings.Instance.creditsScene;
        }

        private void EnableBGM()
        {
            // Both music helpers do nothing when no persistent PlayerManager is active.
            PlayerManager pManager = PersistentObject<PlayerManager>.GetActiveObject();

            if (pManager != null)
            {
                pManager.GetComponent<MusicManager>().PlayRandom();
            }
        }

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
            // Does nothing when no persistent player canvas is active.
            CanvasPlayer player = PersistentObject<CanvasPlayer>.GetActiveObject();

            if (player != null)
            {
                player.smartWatchUI.gameObject.SetActive(false);
                player.cardTransform.gameObject.SetActive(false);
                player.bagButton.gameObject.SetActive(false);
                player.exitButton.gameObject.SetActive(false);
                player.doneButton.gameObject.SetActive(false);
                player.pauseButton.gameObject.SetActive(true);
                player.musicButton.gameObject.SetActive(false);
                player.shopButton.gameObject.SetActive(false);
                player.sleepButton.gameObject.SetActive(false);
                player.pauseButton.gameObject.SetActive(false);
            }
        }

        private IEnumerator IE_BGM()
        {
            yield return new WaitForSeconds(bgmDelay);
            bgm.volume = 0;
            bgm.Play();
            yield return bgm.DOFade(1, bgmFadeInDuration).WaitForCompletion();
            // Hold time between the fades, chosen so the fade-out ends at cutsceneDuration. With
            // duration 20, delay 1, fade-in 2 and fade-out 3, the hold is 14 s. If the parts add
            // up to more than the duration, the hold shrinks to one physics step.
            yield return new WaitForSeconds(Mathf.Max(Time.fixedDeltaTime, cutsceneDuration - (bgmDelay + bgmFadeInDuration + bgmFadeOutDuration)));
            yield return bgm.DOFade(0, bgmFadeOutDuration);
        }
    }
}
