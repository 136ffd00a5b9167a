/*
 * Clickable sprite in the apartment that opens the trivia window. Awake finds the window under the
 * scene's CanvasApartment and hides this object when the trivia assets are disabled. The mouse
 * handlers swap between the normal and hover sprites and drive the Animator's Normal and
 * Highlighted states. The click sound plays on press, and the window opens on release over the
 * object, with a callback that hides the notification marker.
 */
using UnityEngine;
using UnityEngine.Events;
using Grammarian.UI;

namespace Grammarian.Gameplay
{
    public class TriviaFurniture : DimBlockedObject
    {
        [SerializeField] UITriviaWindow m_triviaWindow;
        public Sprite normalSprite;
        public Sprite hoverSprite;
        public GameObject notifObject;
        public AudioReferer clickSound = null;
        //private variables
        private SpriteRenderer m_renderer;
        private Animator m_animator;

        void Awake()
        {
            m_renderer = GetComponent<SpriteRenderer>();
            m_renderer.sprite = normalSprite;
            m_animator = GetComponent<Animator>();

            CanvasApartment canvasApartment = FindObjectOfType<CanvasApartment>();

            // If no CanvasApartment is found, the serialized window reference is kept.
            if (canvasApartment)
            {
                m_triviaWindow = canvasApartment.GetComponentInChildren<UITriviaWindow>(true);
            }

            if (m_triviaWindow.triviaAssets && !m_triviaWindow.triviaAssets.enable)
            {
                this.gameObject.SetActive(false);
            }
        }

        public void OnMouseDown()
        {
            // The handlers return early while the component is disabled, so the object ignores
            // input without being hidden. OnMouseExit has no such check, so the sprite and
            // animator always go back to normal.
            if (!this.enabled) { return; }
            clickSound?.Play();
        }

        public void OnMouseUpAsButton()
        {
            if (!this.enabled) { return; }
            m_triviaWindow.Show(() => { notifObject.SetActive(false); });
            m_animator.CrossFade("Normal", 0.15f);
        }

        public void OnMouseEnter()
        {
            if (!this.enabled) { return; }
            m_renderer.sprite = hoverSprite;
            // Playing from normalized time 0 restarts the highlight even if it was already
            // playing.
            m_animator.Play("Highlighted", 0, 0f);
        }

        public void OnMouseOver()
        {
            if (!this.enabled) { return; }
            m_renderer.sprite = hoverSprite;
        }

        public void OnMouseExit()
        {
            m_renderer.sprite = normalSprite;
            m_animator.CrossFade("Normal", 0.15f);
        }
    }
}
