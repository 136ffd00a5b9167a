/*
 * Turns Unity's OnMouse messages, sent while the pointer interacts with this object's collider,
 * into UnityEvents set up in the inspector. Each message handler forwards its action type to
 * Execute, which fires every trigger entry with that type, so several callbacks can hang off one
 * action. The handlers are virtual so subclasses can add behaviour around them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Grammarian
{
    /// <summary>
    /// attached the Utility script and manage your Mouse Event here
    /// </summary>
    public class MouseTrigger : MonoBehaviour
    {
        [System.Serializable]
        public class Trigger
        {
            public MouseActionType actionId;
            public UnityEvent callback;
        }

        public enum MouseActionType
        {
            OnMouseEnter,
            OnMouseOver,
            OnMouseDown,
            OnMouseDrag,
            OnMouseUp,
            OnMouseUpAsButton,
            OnMouseExit,
        }

        [SerializeField] List<Trigger> m_delegates = new List<Trigger>();

        public List<Trigger> Triggers
        {
            get { return m_delegates; }
            set { m_delegates = value; }
        }

        /// <summary>
        /// Runs in list order; matching entries with a null callback are skipped by the
        /// null-conditional call.
        /// </summary>
        protected virtual void Execute(MouseActionType actionId)
        {
            for (int i = 0; i < Triggers.Count; i++)
            {
                Trigger trigger = Triggers[i];
                if (trigger.actionId == actionId)
                    trigger.callback?.Invoke();
            }
        }

        #region Mouse Event

        protected virtual void OnMouseEnter()
        {
            Execute(MouseActionType.OnMouseEnter);
        }

        /// <summary>
        /// Unity sends this every frame while the pointer stays over the collider, so callbacks
        /// bound to it repeat per frame.
        /// </summary>
        protected virtual void OnMouseOver()
        {
            Execute(MouseActionType.OnMouseOver);        
        }

        protected virtual void OnMouseDown()
        {
            Execute(MouseActionType.OnMouseDown);        
        }

        protected virtual void OnMouseDrag()
        {
            Execute(MouseActionType.OnMouseDrag);        
        }

        protected virtual void OnMouseUp()
        {
            Execute(MouseActionType.OnMouseUp);        
        }

        protected virtual void OnMouseUpAsButton()
        {
            Execute(MouseActionType.OnMouseUpAsButton);        
        }

        protected virtual void OnMouseExit()
        {
            Execute(MouseActionType.OnMouseExit);        
        }

        #endregion
    }
}
