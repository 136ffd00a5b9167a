/*
 * Long-press button for the cheat menu: while cheats are enabled, holding the left mouse button
 * over this object for duration seconds fires onClick. The hold timer resets whenever the pointer
 * leaves or the button is released.
 */
using Grammarian;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Grammarian.UI.Cheat
{
    public class ButtonCheat : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEngine.Events.UnityEvent onClick;

        public float duration;

        private float m_t;
        private bool m_mouseEnter;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!GameplaySettings.Instance.EnableCheat) return;

            m_mouseEnter = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!GameplaySettings.Instance.EnableCheat) return;

            m_mouseEnter = false;
        }

        private void Update()
        {
            if (!GameplaySettings.Instance.EnableCheat) return;

            // The button is read globally, so a press started elsewhere and moved onto the object
            // also counts.
            bool isPressed = Input.GetMouseButton(0);

            if (m_mouseEnter && isPressed)
            {
                m_t += Time.deltaTime;
                // After the threshold, onClick fires on every frame the hold continues, since m_t
                // resets only when the hold ends.
                if (m_t >= duration)
                {
                    onClick?.Invoke();
                }
            }
            else
            {
                m_t = 0;
            }
        }
    }
}
