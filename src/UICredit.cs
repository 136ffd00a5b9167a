/*
 * Runs the credits screen. On enable it scrolls the credits from top to bottom; when the scroll
 * ends or the back action fires, it covers the screen with the canvas fader and then unloads the
 * credits scene. A shared flag keeps a back press from starting a second exit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

using Grammarian.InputSystem;
using Grammarian.UI;

namespace Grammarian
{
	public class UICredit : MonoBehaviour
	{
        public ScrollRect movingCreditRect;
        public AudioReferer backSound;

        public RewiredPlayerAction backAction;

        public float speed = 1f;

        private Coroutine m_resetDelayedCor;

        private bool m_isClicked = false;

        /// <summary>
        /// Resets the view to the top, then lowers the normalized position by speed * 0.001 per
        /// second until it drops below 0.001. Example: speed 50 moves 0.05 per second, so the roll
        /// lasts about 20 seconds.
        /// </summary>
        private IEnumerator IE_ResetDelayed()
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            movingCreditRect.verticalNormalizedPosition = 1f;
            do
            {
                movingCreditRect.verticalNormalizedPosition -= speed * Time.deltaTime * 0.001f;
                yield return wff;
            }
            while (movingCreditRect.verticalNormalizedPosition >= 0.001f);

            // Setting the flag keeps a later back press from starting a second exit.
            m_isClicked = true;
            OnDone();
        }
		
		public void Back()
		{
            // Prevents repeated presses, or a press after the scroll's natural end, from starting
            // several fades and unloads.
            if (!m_isClicked)
            {
                m_isClicked = true;
                backSound?.Play();

                OnDone();
            }
        }

        void OnDone()
        {
            CanvasFader.FaderEvent onCovered = new CanvasFader.FaderEvent();
            // The unload waits for the fader's covered callback, so the scene goes away behind the
            // overlay.
            onCovered.AddListener(() => SceneManager.UnloadSceneAsync(GameplaySettings.Instance.creditsScene));
            CanvasFader.Instance.Show(onCovered, null);
        }

        void OnEnable()
        {
            // Each enable re-arms Back and restarts the roll from the top.
            m_isClicked = false;
            m_resetDelayedCor = StartCoroutine(IE_ResetDelayed());
        }

        void OnDisable()
        {	
			// Stops the roll so it cannot finish and call OnDone while the object is inactive.
			if (m_resetDelayedCor != null)
			{
				StopCoroutine(m_resetDelayedCor);
			}
		}

		// Update is called once per frame
		void Update () 
		{
        	// Skips input polling until Rewired has finished initializing.
        	if (!ReInput.isReady)
        		return;

        	if (backAction.IsButtonDown())
        		Back();
		}
	}
}
