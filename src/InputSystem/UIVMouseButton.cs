/*
 * Lets a controller button press a UI Button while the virtual mouse is in use. Each frame it
 * shows the target prompt only in virtual mouse mode. When the set Rewired action goes down and no
 * tutorial canvas is active, it invokes the Button's onClick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace Grammarian.InputSystem
{
    [RequireComponent(typeof(Button))]
    public class UIVMouseButton : UIVMouseShortcut
    {
        //serialize fields
        [SerializeField] private RectTransform m_targetUI;
        //button action
        [SerializeField, PlayerIdProperty(typeof(RewiredConsts.Player))]
        private int m_player;
        [SerializeField, ActionIdProperty(typeof(RewiredConsts.Action))]
        private int m_action;
        //private variables
        private Button m_button;

        protected override void Awake()
        {
            base.Awake();
            m_button = GetComponent<Button>();
        }

        private void Update()
        {
            if(m_targetUI == null || m_button == null || !ReInput.isReady)
            {
                return;
            }
            //Check if active
            bool isActive = GrammarianInputManager.UsingVirtualMouse;
            // Active state changes only on a mismatch, so SetActive is not called every frame.
            if (m_targetUI.gameObject.activeInHierarchy != isActive)
            {
                m_targetUI.gameObject.SetActive(isActive);
            }
            //check for key up
            if(m_button.enabled && m_player >= 0 && m_action >= 0 && isActive && 
                ReInput.players.GetPlayer(m_player).GetButtonDown(m_action) && !IsBlocked())
            {
                // Invoking onClick directly does not consult the Button's interactable state; only
                // the component's enabled flag is checked above.
                m_button.onClick.Invoke();
            }
        }
    }
}
