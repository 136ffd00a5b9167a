/*
 * Gives a BriefingObject a controller shortcut while the virtual mouse is in use. Each frame it
 * shows its button prompt canvas only in virtual mouse mode. When the set Rewired button goes down
 * and no tutorial canvas is active, it opens the briefing as if clicked. It also keeps the prompt
 * drawn just above the briefing sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace Grammarian.InputSystem
{
    public class UIVMouseBrief : UIVMouseShortcut
    {
        //serialize fields
        [SerializeField] private Canvas m_buttonUI;
        [SerializeField] private SpriteRenderer m_spriteRenderer;
        //button action
        [SerializeField, PlayerIdProperty(typeof(RewiredConsts.Player))]
        private int m_player;
        [SerializeField, ActionIdProperty(typeof(RewiredConsts.Action))]
        private int m_action;
        //private variables
        private Gameplay.BriefingObject m_briefing;

        protected override void Awake()
        {
            base.Awake();
            m_briefing = GetComponent<Gameplay.BriefingObject>();
        }

        private void Update()
        {
            // Does nothing until the prompt canvas and briefing are present and Rewired reports
            // ready.
            if (m_buttonUI == null || m_briefing == null || !ReInput.isReady)
            {
                return;
            }
            //Check if active
            bool isActive = GrammarianInputManager.UsingVirtualMouse;
            if (m_buttonUI.gameObject.activeInHierarchy != isActive)
            {
                m_buttonUI.gameObject.SetActive(isActive);
            }
            //check for key up
            if (m_briefing.enabled && m_player >= 0 && m_action >= 0 && isActive && 
                ReInput.players.GetPlayer(m_player).GetButtonDown(m_action) && !IsBlocked())
            {
                // Calls the briefing's own release handler, so the same path as a mouse click is
                // taken, and only while the briefing component is enabled.
                m_briefing.OnMouseUpAsButton();
            }
            //Update sorting layer if any
            if(m_spriteRenderer != null)
            {
                m_buttonUI.sortingLayerID = m_spriteRenderer.sortingLayerID;
                // Putting the canvas one sorting order above the sprite on the same layer keeps
                // the prompt in front; a sprite at order 5 gives the canvas 6.
                m_buttonUI.sortingOrder = m_spriteRenderer.sortingOrder + 1;
            }
        }
    }
}
