/*
 * Plays a click sound and raises onClick when a Selectable is pressed with the left pointer button
 * or submitted, provided it is active and interactable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Grammarian
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableEventHandler : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, ISubmitHandler
    {
        public AudioReferer clickSound;
        public UnityEvent onClick;

        private Selectable m_selectable;

        private void Press()
        {
            if (m_selectable.IsActive() && m_selectable.IsInteractable())
            {
                clickSound?.Play();
                onClick?.Invoke();
            }
        }

        private void Awake()
        {
            m_selectable = GetComponent<Selectable>();
        }

        /// <summary>
        /// Fires on press, not release, so the action happens as the button goes down.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        /// <summary>
        /// Left empty; implementing it still stops click events here instead of letting them reach
        /// a parent's handler.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
        }

        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }
}
