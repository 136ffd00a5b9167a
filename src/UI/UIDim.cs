/*
 * Stackable modal dim layer. Each enabled dim pushes itself onto the static ActiveObjects list,
 * and only the last one answers the back action or a click on itself by invoking onBack. The first
 * dim to open disables every DimBlockedObject and hides the CanvasPlayer buttons, saving their
 * states in static dictionaries that all dims share. Those states are restored only when the last
 * dim is disabled, and SetButtonState changes the state a hidden button will get back.
 */
using Grammarian.Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Grammarian.UI
{
    public class UIDim : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Ordered stack of enabled dims; the last entry is the topmost and the only one that
        /// reacts.
        /// </summary>
        public static List<UIDim> ActiveObjects = new List<UIDim>();

        public KeyCode backKey;

        public Grammarian.InputSystem.RewiredPlayerAction backAction;

        public UnityEngine.Events.UnityEvent onBack;

        // The frame in which a dim last answered the back action, so a dim that becomes the top
        // later in that frame does not answer the same press.
        private static int s_backFrame = -1;

        /// <summary>
        /// Shared by all dims: the saved active states of the player buttons, non-empty while those
        /// buttons are hidden.
        /// </summary>
        protected static Dictionary<GameObject, bool> m_playerButtonStates = new Dictionary<GameObject, bool>();
        protected static Dictionary<DimBlockedObject, bool> m_blockedObjects = new Dictionary<DimBlockedObject, bool>();

        private void OnEnable()
        {
            // Every dim registers the blocked objects present when it opens; objects already
            // recorded keep their first saved state.
            RegisterBlockedObjects(FindObjectsOfType<DimBlockedObject>());
            RegisterPlayerButtonStates();

            // Destroyed entries are pruned, and this dim moves to the top even if it was already
            // listed.
            ActiveObjects = ActiveObjects.FindAll(x => x != null);
            if (ActiveObjects.Contains(this)) { ActiveObjects.Remove(this); }
            ActiveObjects.Add(this);
        }

        private void OnDisable()
        {
            ActiveObjects.Remove(this);

            // Restoring waits for the last dim, so closing a nested dim does not re-enable what an
            // outer dim still blocks.
            if (ActiveObjects.Count <= 0)
            {
                UnregisterBlockedObjects();
                UnregisterPlayerButtonStates();
            }
        }

        private void OnDestroy()
        {
            ActiveObjects.Remove(this);
        }

        private void Update()
        {
            if (ActiveObjects.Count <= 0 || ActiveObjects[ActiveObjects.Count - 1] != this)
            {
                return;
            }

            // Example: the top dim's onBack closes it in Update, which makes another dim the top.
            // That dim sees the recorded frame and ignores the same press.
            if (backAction.IsButtonDown() && s_backFrame != Time.frameCount)
            {
                s_backFrame = Time.frameCount;
                onBack?.Invoke();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (ActiveObjects.Count <= 0 || ActiveObjects[ActiveObjects.Count - 1] != this)
            {
                return;
            }

            // A click that ends a drag does not count as back.
            if (!eventData.dragging)
            {
                onBack?.Invoke();
            }
        }

        private void RegisterBlockedObjects(DimBlockedObject[] blockedObjects)
        {
            if (m_blockedObjects == null) { m_blockedObjects = new Dictionary<DimBlockedObject, bool>(); }

            for (int i = 0; i < blockedObjects.Length; i++)
            {
                DimBlockedObject blockedObject = blockedObjects[i];
                if (blockedObject == null) { continue; }

                if (!m_blockedObjects.ContainsKey(blockedObject))
                {
                    m_blockedObjects.Add(blockedObject, blockedObject.enabled);
                    blockedObject.enabled = false;
                }
            }
        }

        private void UnregisterBlockedObjects()
        {
            foreach (var key in m_blockedObjects.Keys)
            {
                if (key == null) { continue; }
                key.enabled = m_blockedObjects[key];
            }
            m_blockedObjects = new Dictionary<DimBlockedObject, bool>();
        }

        private void RegisterPlayerButtonStates()
        {
            // Only the first dim saves and hides the buttons; nested dims return here so they
            // don't record the already hidden state as the one to restore.
            if (m_playerButtonStates != null && m_playerButtonStates.Count > 0) { return; }

            CanvasPlayer canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            // Without an active CanvasPlayer, nothing is saved or hidden.
            if (canvasPlayer == null) { return; }

            m_playerButtonStates = new Dictionary<GameObject, bool>();
            m_playerButtonStates.Add(canvasPlayer.bagButton.gameObject, canvasPlayer.bagButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.exitButton.gameObject, canvasPlayer.exitButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.doneButton.gameObject, canvasPlayer.doneButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.musicButton.gameObject, canvasPlayer.musicButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.shopButton.gameObject, canvasPlayer.shopButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.sleepButton.gameObject, canvasPlayer.sleepButton.gameObject.activeSelf);
            m_playerButtonStates.Add(canvasPlayer.pauseButton.gameObject, canvasPlayer.pauseButton.gameObject.activeSelf);

            canvasPlayer.bagButton.gameObject.SetActive(false);
            canvasPlayer.exitButton.gameObject.SetActive(false);
            canvasPlayer.doneButton.gameObject.SetActive(false);
            canvasPlayer.musicButton.gameObject.SetActive(false);
            canvasPlayer.shopButton.gameObject.SetActive(false);
            canvasPlayer.sleepButton.gameObject.SetActive(false);
            canvasPlayer.pauseButton.gameObject.SetActive(false);
        }

        public void SetButtonState(UnityEngine.UI.Button button, bool isEnable)
        {
            // Only buttons currently held hidden are updated, and the new value applies when the
            // last dim closes; calls for any other button are ignored.
            if (m_playerButtonStates.ContainsKey(button.gameObject))
            {
                m_playerButtonStates[button.gameObject] = isEnable;
            }
        }

        private void UnregisterPlayerButtonStates()
        {
            foreach (var obj in m_playerButtonStates.Keys)
            {
                if (obj == null) { continue; }
                obj.SetActive(m_playerButtonStates[obj]);
            }
            // Cleared so the next first dim saves fresh states.
            m_playerButtonStates = new Dictionary<GameObject, bool>();
        }
    }
}
