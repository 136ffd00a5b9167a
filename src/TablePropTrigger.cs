/*
 * Forwards mouse input to the MouseTrigger base through two paths: Unity's OnMouse messages when
 * the DraggableUI is not a UI object, and EventSystem pointer callbacks when it is. Both paths
 * need the DraggableUI enabled with a world camera set. A release only counts after a drag and
 * while HasSmallStaminaLeft returns true, and it clears the drag flag.
 */
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Grammarian
{
    [RequireComponent(typeof(DraggableUI))]
    public class TablePropTrigger : MouseTrigger, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private DraggableUI m_draggableUI;
        private PlayerManager m_playerManager;

        private bool m_isDragging;

        /// <summary>
        /// CanExecute gates the OnMouse message path and CanExecuteUI gates the pointer path; at
        /// most one can be true at a time, depending on IsUIObject.
        /// </summary>
        private bool CanExecute => !m_draggableUI.IsUIObject && m_draggableUI.enabled && m_draggableUI.worldCamera != null;
        private bool CanExecuteUI => m_draggableUI.IsUIObject && m_draggableUI.enabled && m_draggableUI.worldCamera != null;

        protected override void OnMouseEnter()
        {
            if (CanExecute)
                base.OnMouseEnter();
        }

        protected override void OnMouseOver()
        {
            if (CanExecute)
                base.OnMouseOver();
        }

        protected override void OnMouseDown()
        {
            if (CanExecute)
                base.OnMouseDown();
        }

        protected override void OnMouseDrag()
        {
            if (CanExecute)
            {
                m_isDragging = true;
                base.OnMouseDrag();
            }
        }

        protected override void OnMouseUp()
        {
            // A press and release with no drag in between leaves m_isDragging false, so no release
            // is forwarded.
            if (CanExecute && m_playerManager.HasSmallStaminaLeft() && m_isDragging)
            {
                m_isDragging = false;
                base.OnMouseUp();
            }
        }

        protected override void OnMouseUpAsButton()
        {
            if (CanExecute)
                base.OnMouseUpAsButton();
        }

        protected override void OnMouseExit()
        {
            if (CanExecute)
                base.OnMouseExit();
        }

        #region Unity Event Function

        private void Awake()
        {
            m_draggableUI = GetComponent<DraggableUI>();
            // Looks up the shared PlayerManager once, for the stamina check on release.
            m_playerManager = PersistentObject<PlayerManager>.GetActiveObject();
            m_isDragging = false;
        }

        /// <summary>
        /// Pointer events call Execute directly with the matching MouseActionType instead of going
        /// through the overridden OnMouse methods.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (CanExecuteUI)
                Execute(MouseActionType.OnMouseDown);
        }
        
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (CanExecuteUI && m_playerManager.HasSmallStaminaLeft() && m_isDragging)
            {
                m_isDragging = false;
                Execute(MouseActionType.OnMouseUp);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (CanExecuteUI)
            {
                m_isDragging = true;
                Execute(MouseActionType.OnMouseDrag);
            }
        }

        #endregion
    }
}
