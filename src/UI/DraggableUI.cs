/*
 * Lets the player drag an object with the mouse, either as a world object through the OnMouse
 * callbacks or as a canvas object through EventSystem pointer handlers. IsUIObject selects which
 * of the two routes responds, so the same press isn't handled twice. Press and drag events compute
 * a target position, and FixedUpdate moves the rigidbody there. The target is first clipped by
 * sweeping the collider against the Default layer. Stamina gates everything: with none left, input
 * is ignored, and releasing after a real move costs stamina.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Grammarian.IO;
using Rewired.UI.ControlMapper;
using Grammarian.InputSystem;
using Grammarian.Gameplay;

namespace Grammarian.UI
{
    public class DraggableUI : DimBlockedObject, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public bool IsUIObject { get; private set; }

        public Camera worldCamera;
        public float maxVelocity;
        public new Collider2D collider;
        public bool showZeroEnergyTooltip;
        
        private PlayerManager     m_playerManager;
        private CanvasPlayer      m_playerCanvas;

        private Rigidbody2D m_rigidbody;

        private bool  m_isDragging;
        private Vector3 m_dragPos;
        private Vector3 m_startPos;

        private Vector2 m_dragOffset;

        private ContactFilter2D m_contactFilter;

        private const float M_MIN_DELTAPOS = 0.25f;


        void Awake()
        {
            // Whether a Canvas exists among the parents decides which input route is active for
            // the whole lifetime.
            IsUIObject = GetComponentInParent<Canvas>() != null;
            m_playerManager = PersistentObject<PlayerManager>.GetActiveObject();
            m_playerCanvas = PersistentObject<CanvasPlayer>.GetActiveObject();
            m_rigidbody = GetComponent<Rigidbody2D>();
            m_startPos = transform.position;
            m_dragPos = Vector3.zero;
            m_dragOffset = Vector3.zero;
            m_isDragging = false;

            m_contactFilter = new ContactFilter2D();
            // Only colliders on the Default layer block the drag sweep.
            m_contactFilter.layerMask = LayerMask.GetMask("Default");
            m_contactFilter.useLayerMask = true;
        }

        public void OnMouseDown()
        {
            if(IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnDown(GrammarianInputManager.MouseState.screenPosition);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(!IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnDown(eventData.position);
        }

        public void OnDown(Vector2 mousePosition)
        {
            // With no stamina left, no drag offset is recorded and, if enabled, a worn-out tooltip
            // appears at the cursor.
            if (!m_playerManager.HasSmallStaminaLeft())
            {
                if (showZeroEnergyTooltip)
                {
                    Vector3 worldPos = m_playerCanvas.GetWorldPosition(mousePosition);
                    m_playerCanvas.ShowGameplayTooltip(worldPos, CanvasPlayer.GameplayTooltipType.WornOut);
                }
                return;
            }
            // The z component is the depth from the camera to the object, so ScreenToWorldPoint
            // lands on the object's plane. For example, an object at z 0 and a camera at z -10
            // gives a depth of 10.
            Vector3 mousePos  = new Vector3(mousePosition.x, mousePosition.y, transform.position.z - worldCamera.transform.position.z);
            // The offset keeps the grabbed point under the cursor instead of snapping the object's
            // pivot to it.
            m_dragOffset      = transform.position - worldCamera.ScreenToWorldPoint(mousePos);
            // The press position is the reference for the release check in OnUp.
            m_startPos = transform.position;
        }

        public void OnMouseUp()
        {
            if(IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnUp();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnUp();
        }

        public void OnUp()
        {
            if (!m_playerManager.HasSmallStaminaLeft())
            {
                return;
            }
            // Moves of M_MIN_DELTAPOS (0.25 world units) or less, such as a plain click, cost no
            // stamina.
            if (Vector3.Distance(transform.position, m_startPos) > M_MIN_DELTAPOS)
            {
                m_playerManager.ReduceSmallStamina();
                if(m_playerManager.SmallStaminaCost < 0)
                {
                    m_playerCanvas.SpawnFX(m_playerCanvas.GetWorldPosition(GrammarianInputManager.MouseState.screenPosition), CanvasPlayer.FXType.Stamina);
                }
            }
            // Clearing the flag stops FixedUpdate from moving the body any further.
            m_isDragging = false;
        }

        public void OnMouseDrag()
        {
            if (IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnDrag(GrammarianInputManager.MouseState.screenPosition);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!IsUIObject || !enabled || worldCamera == null)
            {
                return;
            }

            OnDrag(GrammarianInputManager.MouseState.screenPosition);
        }

        public void OnDrag(Vector2 mousePosition)
        {
            if (!m_playerManager.HasSmallStaminaLeft())
            {
                return;
            }
            // Dragging starts with the first drag event, not with the press. Until then
            // FixedUpdate leaves the body alone.
            m_isDragging = true;

            m_dragPos = worldCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, transform.position.z - worldCamera.transform.position.z));
            m_dragPos.x += m_dragOffset.x;
            m_dragPos.y += m_dragOffset.y;

            // Only x and y are clipped against obstacles; z stays at the unprojected value.
            Vector2 colliderPos = GetClosestColliderPosition(m_dragPos);
            m_dragPos.x = colliderPos.x;
            m_dragPos.y = colliderPos.y;
        }

        /// <summary>
        /// Sweeps the collider from where it is now toward where the drag would put it. On a hit,
        /// the contact centroid less the collider's offset is the new position, which stops the
        /// item at the obstacle.
        /// </summary>
        private Vector2 GetClosestColliderPosition(Vector3 position)
        {
            Vector2 resultPosition = position;

            RaycastHit2D[] hits = new RaycastHit2D[1];

            Vector3 baseColliderPos = collider.bounds.center;
            // dif is the offset from the pivot to the collider's centre. It is used to convert
            // between pivot and collider positions.
            Vector3 dif             = baseColliderPos - transform.position;
            Vector3 expectedColliderPos = position + dif;

            Vector2 dir = new Vector2(expectedColliderPos.x - baseColliderPos.x, expectedColliderPos.y - baseColliderPos.y).normalized;
            // For example, with the pivot at (0,0), the collider centre at (0,0.5) and a target of
            // (3,0), the sweep runs along (1,0) for 3 units.
            float dist  = Vector2.Distance(expectedColliderPos, baseColliderPos);

            // The hit buffer holds one result, so only the first contact found is used.
            if (collider.Cast(dir, m_contactFilter, hits, dist) > 0)
            {
                // Subtracting dif turns the collider position back into a pivot position.
                resultPosition.x = hits[0].centroid.x - dif.x;
                resultPosition.y = hits[0].centroid.y - dif.y;
            }


            return resultPosition;
        }

        private void FixedUpdate()
        {
            if(worldCamera == null)
            {
                return;
            }
            if (m_isDragging)
            {
                // Moving through MovePosition in FixedUpdate keeps the motion inside the physics
                // step. The body keeps being moved toward m_dragPos until OnUp clears the flag.
                m_rigidbody.MovePosition(m_dragPos);
            }

        }
    }
}
