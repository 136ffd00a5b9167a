/*
 * Raises a UnityEvent each time the EventSystem reports a pointer click on this object, with any
 * button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Grammarian
{
    public class PointerClickHandler : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onPointerClick;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onPointerClick?.Invoke();
        }
    }
}
