/*
 * Base for the virtual mouse shortcut components. Awake caches the parent GraphicRaycaster and a
 * reusable pointer event, so subclasses overriding Awake call base.Awake first. IsBlocked reports
 * whether a tutorial canvas is active. Raycasted checks whether this object is the top UI hit at
 * its own screen position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Grammarian.InputSystem
{
    public class UIVMouseShortcut : MonoBehaviour
    {
        private GraphicRaycaster m_raycaster;
        private PointerEventData m_eventData;
        private List<RaycastResult> m_results;

        protected virtual void Awake()
        {
            m_raycaster = this.GetComponentInParent<GraphicRaycaster>();
            m_eventData = new PointerEventData(EventSystem.current);
            m_results = new List<RaycastResult>();
        }

        protected bool IsBlocked()
        {
            // Searches the scene on each call instead of caching, so a tutorial canvas that
            // appears later is still found.
            var canvasTut = Object.FindObjectOfType<Grammarian.UI.CanvasTutorial>();
            return canvasTut != null && canvasTut.gameObject.activeInHierarchy;
        }

        protected bool Raycasted()
        {
            try
            {
                m_eventData.position = GetScreenPosition();
                m_results.Clear();
                m_raycaster.Raycast(m_eventData, m_results);
                // Only the first result counts, so this object must be the topmost graphic at that
                // point. With no hits, the index throws and the catch turns it into false.
                if (m_results[0].gameObject == this.gameObject)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        private Vector2 GetScreenPosition()
        {
            try
            {
                // Projects this object's position through the main camera; if that fails, the
                // catch returns (0, 0).
                return Camera.main.WorldToScreenPoint(this.transform.position);
            }
            catch
            {
            }
            return Vector2.zero;
        }
    }
}
