/*
 * Same shortcut as UIVMouseButton but with two prompt objects. One is shown in virtual mouse mode
 * and the other otherwise, so the two are kept in opposite states.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace Grammarian.InputSystem
{
    [RequireComponent(typeof(Button))]
    public class UIVMouseButtonII : UIVMouseShortcut
    {
        //serialize fields
        [SerializeField] private RectTransform m_activeUI;
        [SerializeField] private RectTransform m_inactiveUI;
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
            if (m_activeUI == null || m_inactiveUI == null || m_button == null || !ReInput.isReady)
            {
                return;
            }
            //Check if active
            bool isActive = GrammarianInputManager.UsingVirtualMouse;
            if (m_activeUI.gameObject.activeInHierarchy != isActive)
            {
                m_activeUI.gameObject.SetActive(isActive);
            }
            // Equality here means the inactive prompt is in the wrong state, so it is set to the
            // opposite of isActive.
            if (m_inactiveUI.gameObject.activeInHierarchy == isActive)
            {
                m_inactiveUI.gameObject.SetActive(!isActive);
            }
            //check for key up
            if (m_button.enabled && m_player >= 0 && m_action >= 0 && isActive &&
                ReInput.players.GetPlayer(m_player).GetButtonDown(m_action) && !IsBlocked())
            {
                m_button.onClick.Invoke();
            }
        }
    }
}
