/*
 * Moves a UI pointer to follow a screen position, placing it in the world through the camera of
 * the first Canvas found under its root. Components are looked up lazily on each position change,
 * so OnScreenPositionChanged works without prior setup. Visibility is read and set on the separate
 * serialized pointer object, not on the transform that is moved.
 */
using UnityEngine;

namespace Grammarian.InputSystem
{
    public class UIMousePointer : MonoBehaviour
    {
        //serialize fields
        [SerializeField] private RectTransform m_pointerObject;
        //private variables
        private Canvas m_canvas;
        private RectTransform m_rectTransform;

        public bool IsVisible
        {
            get { return m_pointerObject.gameObject.activeInHierarchy; }
        }

        private void Initialize()
        {
            //initialize canvas
            if (m_canvas == null)
            {
                // GetComponentInChildren on the root checks the root itself first and then its
                // children, returning the first Canvas found.
                m_canvas = this.transform.root.GetComponentInChildren<Canvas>();
            }
            //intialize rest of components
            if (m_rectTransform == null)
            {
                m_rectTransform = this.GetComponent<RectTransform>();
            }
        }

        public void OnScreenPositionChanged(Vector2 screenPosition)
        {
            Initialize();
            // convert screenposition to world space
            m_rectTransform.position = GetWorldPosition(screenPosition);
        }

        public Vector3 GetWorldPosition(Vector2 screenPosition)
        {
            try
            {
                // Depth is the distance along z from the canvas camera to this object, keeping the
                // converted point in this object's plane. If the canvas or camera is missing, the
                // exception leads to the current position, so the pointer stays where it is.
                var screenPos = new Vector3(screenPosition.x, screenPosition.y, this.transform.position.z - m_canvas.worldCamera.transform.position.z);
                return m_canvas.worldCamera.ScreenToWorldPoint(screenPos);
            }
            catch
            {
                //do nothing
            }
            return this.transform.position;
        }

        public void SetPointerVisible(bool isVisible)
        {
            try
            {
                // Errors such as an unassigned pointer object are swallowed, and the call then has
                // no effect.
                m_pointerObject.gameObject.SetActive(isVisible);
            }
            catch
            {

            }
        }
    }
}
