/*
 * Raises UnityEvents for pointer press, release, click, drag, enter and exit on a 2D collider
 * while the game drives a virtual mouse. Each frame it converts the virtual mouse screen position
 * to world space with the main camera and tests it against the collider. It then compares the
 * result with the pressed and hover state kept from earlier frames. Nothing happens when there is
 * no main camera or the virtual mouse is off. PointerEvent is a serializable UnityEvent that
 * carries a Vector2.
 */
using UnityEngine;

namespace Grammarian.InputSystem
{
    public class NonUIEventHandler : Grammarian.Gameplay.DimBlockedObject
    {
        //Events
        public UnityEngine.Events.UnityEvent onPointerDown;
        public UnityEngine.Events.UnityEvent onPointerUp;
        public UnityEngine.Events.UnityEvent onPointerDrag;
        public UnityEngine.Events.UnityEvent onPointerEnter;
        public UnityEngine.Events.UnityEvent onPointerExit;
        public UnityEngine.Events.UnityEvent onClick;
        //private variables
        private Collider2D m_collider;
        /// <summary>
        /// Set by a press over the object and cleared by the next release anywhere. A press that
        /// starts here keeps drag and up events coming even after the pointer leaves.
        /// </summary>
        private bool m_isPressed;
        private bool m_isOver;

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            m_collider = this.GetComponent<Collider2D>();
        }

        private void Update()
        {
            if (Camera.main == null || !GrammarianInputManager.UsingVirtualMouse)
            {
                return;
            }
            //check if pointer is over the object
            bool isPointerOver = IsPointerOver();
            //check if left click down
            if (isPointerOver && GrammarianInputManager.MouseState.leftButton.isDown)
            {
                onPointerDown?.Invoke();
                m_isPressed = true;
            }
            //check if left click up
            if (m_isPressed && GrammarianInputManager.MouseState.leftButton.isUp)
            {
                onPointerUp?.Invoke();
                m_isPressed = false;
                // Click fires only when the release also lands on the collider; releasing
                // elsewhere raises onPointerUp alone.
                if (isPointerOver)
                {
                    onClick?.Invoke();
                }
            }
            //check left click drag
            if (m_isPressed && GrammarianInputManager.MouseState.leftButton.isDragged)
            {
                onPointerDrag?.Invoke();
            }
            //check if pointer just entered
            if (isPointerOver && !m_isOver)
            {
                m_isOver = isPointerOver;
                onPointerEnter?.Invoke();
            }
            //check if pointer just exited
            if (!isPointerOver && m_isOver)
            {
                m_isOver = isPointerOver;
                onPointerExit?.Invoke();
            }
        }

        private bool IsPointerOver()
        {
            try
            {
                Vector3 worldPosition = GetWorldPosition(GrammarianInputManager.MouseState.screenPosition);
                return m_collider.OverlapPoint(worldPosition);
            }
            catch(System.Exception e)
            {
                Debug.LogWarning(e.ToString());
            }
            // Any exception is logged and counts as not over.
            return false;
        }

        public Vector3 GetWorldPosition(Vector2 screenPosition)
        {
            try
            {
                // The z value is the object's distance along z from the camera, so the converted
                // point lies in the object's own depth plane; for example, an object at z 0 and a
                // camera at z -10 give 10.
                var screenPos = new Vector3(screenPosition.x, screenPosition.y, this.transform.position.z - Camera.main.transform.position.z);
                return Camera.main.ScreenToWorldPoint(screenPos);
            }
            catch
            {
                //do nothing
            }
            // If the conversion throws, the object's own position is returned instead.
            return this.transform.position;
        }
    }

    [System.Serializable]
    public class PointerEvent : UnityEngine.Events.UnityEvent<Vector2>
    {

    }
}
