/*
 * Runs a single persistent screen fader: it plays a show animation, calls an optional callback
 * once the screen is covered, then plays a hide animation, calls a completion callback and
 * deactivates itself. The instance is created on first access from a Resources prefab and starts
 * inactive; Show turns it on and runs the sequence in one coroutine. Calling Show again stops the
 * running sequence, so callbacks still waiting in the interrupted fade never fire.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Grammarian.UI
{
    public class CanvasFader : MonoBehaviour
    {
        #region 
        private static CanvasFader m_instance = null;
        #endregion

        #region Getter

        public static CanvasFader Instance
        {
            get
            {
                if(m_instance == null)
                {
                    // The prefab is instantiated once and reused. Awake marks it
                    // DontDestroyOnLoad, so the same fader survives scene loads.
                    m_instance = Instantiate(Resources.Load<CanvasFader>("CanvasFader"));
                    m_instance.gameObject.SetActive(false);
                }
                return m_instance;
            }
        }
        #endregion

        public float showDuration = 1f;
        public float hideDuration = 2f;

        [Header("Sound")]
        public AudioReferer loadingInSound;
        public AudioReferer loadingOutSound;

        private Coroutine m_fadeCoroutine;

        private Animator m_animator;

        private void Awake()
        {
            if(m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }

            DontDestroyOnLoad(gameObject);
        }

        public void Show(FaderEvent onCovered = null, FaderEvent onCompleted = null)
        {
            // The callbacks fire at the end of each phase, because the covered wait equals
            // showDuration and the completed wait equals hideDuration, which leaves both
            // remainders at 0.
            Show(showDuration, onCovered, hideDuration, onCompleted);
        }

        public void Show(float coveredDuration, FaderEvent onCovered, float completedDuration, FaderEvent onCompleted)
        {
            gameObject.SetActive(true);
            if (m_fadeCoroutine != null)
            {
                // Only one fade runs at a time. Stopping the old coroutine drops whatever
                // callbacks it had not yet invoked.
                StopCoroutine(m_fadeCoroutine);
            }
            m_fadeCoroutine = StartCoroutine(IE_Fade(coveredDuration, onCovered, completedDuration, onCompleted));
        }

        private IEnumerator IE_Fade(float coveredDuration, FaderEvent onCovered, float completedDuration, FaderEvent onCompleted)
        {
            if(m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }

            loadingInSound?.PersistentPlay();

            m_animator.Play("fader show");

            // coveredDuration splits the show phase. With showDuration 1 and coveredDuration 0.4,
            // onCovered fires at 0.4s and the hide starts 0.6s later. If coveredDuration exceeds
            // showDuration, the remainder clamps to 0 and the show phase lasts coveredDuration.
            float t = Mathf.Max(0, coveredDuration);
            float tRemainder = Mathf.Max(0, showDuration - coveredDuration);

            yield return new WaitForSeconds(t);

            if(onCovered != null)
            {
                onCovered.Invoke();
            }

            yield return new WaitForSeconds(tRemainder);

            m_animator.Play("fader hide");
            loadingOutSound?.PersistentPlay();

            yield return new WaitForEndOfFrame();

            // The hide phase is split the same way, by completedDuration against hideDuration.
            t = Mathf.Max(0, completedDuration);
            tRemainder = Mathf.Max(0, hideDuration - completedDuration);

            yield return new WaitForSeconds(t);

            if(onCompleted != null)
            {
                onCompleted.Invoke();
            }

            yield return new WaitForSeconds(tRemainder);

            // The object is switched off only after the whole sequence, so the next Show must
            // reactivate it.
            this.gameObject.SetActive(false);
        }

        public class FaderEvent : UnityEvent
        {

        }
    }
}
