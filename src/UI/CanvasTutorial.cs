/*
 * Drives a one-time, step-by-step tutorial overlay. Play shows the group for the requested type,
 * hides its children and shows the first, disables every DimBlockedObject in the scene and pauses
 * the TimeManager; each button under the canvas calls Next to advance one child. Stepping past the
 * last child calls Close, which marks the tutorial triggered in the savegame data, restores the
 * blocked objects and time state, and deactivates or destroys the canvas. HasTutorial tells
 * callers whether a tutorial is still pending.
 */
using Grammarian.Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class CanvasTutorial : MonoBehaviour
    {
        /// <summary>
        /// Static, so it reflects whether any tutorial canvas is open; Play sets it and Close
        /// clears it.
        /// </summary>
        public static bool IsOpened { get; private set; }

        public enum Type
        {
            Office, Document, LvComplete, Bag, Apartment, Shop, Transport, Battle
        }

        [Header("Components")]
        public Transform office;
        public Transform document;
        public Transform lvComplete;
        public Transform bag;
        public Transform apartment;
        public Transform shop;
        public Transform transport;
        public Transform battle;

        /// <summary>
        /// When true, Close destroys the canvas object after deactivating it.
        /// </summary>
        public bool AutoDestroy { get; set; }

        private Type m_currentType;
        /// <summary>
        /// Children of the active group, one per tutorial step; m_index points at the visible one.
        /// </summary>
        private List<Transform> m_currentItems;
        private int m_index;

        /// <summary>
        /// Maps each component this canvas disabled to its enabled state before Play, so Close can
        /// restore it.
        /// </summary>
        protected Dictionary<DimBlockedObject, bool> m_blockedObjects = new Dictionary<DimBlockedObject, bool>();
        /// <summary>
        /// TimeManager enabled state saved by SetTime(false) and written back by SetTime(true).
        /// </summary>
        private bool m_timeState;

        private void Awake()
        {
            InitializeButtons();
        }

        private void InitializeButtons()
        {
            // Includes inactive children, so buttons in every tutorial group, shown or not,
            // advance the tutorial.
            Button[] buttons = transform.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                button.onClick.AddListener(Next);
            }
        }

        public static bool HasTutorial(Type tutorialType)
        {
            // A tutorial is pending only when the savegame has an entry for its type that is not
            // yet triggered; a type with no entry is never pending.
            int savedataIndex = SavegameManager.Instance.data.tutorialData.FindIndex(x => x.tutorialType == tutorialType);
            return savedataIndex >= 0 && !SavegameManager.Instance.data.tutorialData[savedataIndex].isTriggered;
        }

        public void Play(Type tutorialType)
        {
            // Captured before IsOpened is set, so only the first Play saves the time state.
            bool wasOpened = IsOpened;
            IsOpened = true;
            m_currentType = tutorialType;
            // Components already in the dictionary keep their first saved state, so a second Play
            // does not record them as disabled.
            RegisterBlockedObjects(FindObjectsOfType<DimBlockedObject>());

            office.gameObject.SetActive(tutorialType == Type.Office);
            document.gameObject.SetActive(tutorialType == Type.Document);
            lvComplete.gameObject.SetActive(tutorialType == Type.LvComplete);
            bag.gameObject.SetActive(tutorialType == Type.Bag);
            apartment.gameObject.SetActive(tutorialType == Type.Apartment);
            shop.gameObject.SetActive(tutorialType == Type.Shop);
            transport.gameObject.SetActive(tutorialType == Type.Transport);
            battle.gameObject.SetActive(tutorialType == Type.Battle);

            // An enum value outside the cases leaves this empty list, and the first Next then
            // closes the tutorial.
            m_currentItems = new List<Transform>();
            switch (tutorialType)
            {
                case Type.Office:
                    m_currentItems = GetItems(office);
                    break;
                case Type.Document:
                    m_currentItems = GetItems(document);
                    break;
                case Type.LvComplete:
                    m_currentItems = GetItems(lvComplete);
                    break;
                case Type.Bag:
                    m_currentItems = GetItems(bag);
                    break;
                case Type.Apartment:
                    m_currentItems = GetItems(apartment);
                    break;
                case Type.Shop:
                    m_currentItems = GetItems(shop);
                    break;
                case Type.Transport:
                    m_currentItems = GetItems(transport);
                    break;
                case Type.Battle:
                    m_currentItems = GetItems(battle);
                    break;
            }

            // All steps are hidden first; SelectItem then shows only index 0.
            for (int i = 0; i < m_currentItems.Count; i++)
            {
                m_currentItems[i].gameObject.SetActive(false);
            }

            m_index = 0;
            SelectItem(m_index, m_currentItems);
            // Pauses the clock last, after the TimeManager's current enabled state has been saved
            // in SetTime; a Play while already open keeps the state saved by the first.
            if (!wasOpened) SetTime(false);
        }

        private List<Transform> GetItems(Transform itemParent)
        {
            List<Transform> transformItems = new List<Transform>();
            for (int i = 0; i < itemParent.childCount; i++)
            {
                transformItems.Add(itemParent.GetChild(i));
            }
            return transformItems;
        }

        public void Next()
        {
            // Presses are ignored while a screen fade or a transport fade is running.
            if (!CanReceiveInput()) { return; }

            m_index++;
            // Example: with three steps, indexes 0, 1 and 2 show in turn, and the third Next makes
            // m_index 3 and closes.
            if (m_currentItems != null && m_index >= m_currentItems.Count)
            {
                Close();
                return;
            }

            SelectItem(m_index, m_currentItems);
        }

        public void SelectItem(int index, List<Transform> items)
        {
            try
            {
                // Shows only the item at index and hides the rest; an index past the end hides
                // them all. Any exception, such as from a null list, is caught and ignored.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].gameObject.SetActive(i == index);
                }
            }
            catch { }
        }

        public void Close()
        {
            IsOpened = false;

            // Marks the entry as triggered so HasTutorial returns false for this type afterwards;
            // with no entry for the type, nothing is recorded.
            int savedataIndex = SavegameManager.Instance.data.tutorialData.FindIndex(x => x.tutorialType == m_currentType);
            if (savedataIndex >= 0)
            {
                SavegameData.TutorialData savedata = SavegameManager.Instance.data.tutorialData[savedataIndex];
                savedata.isTriggered = true;
                SavegameManager.Instance.data.tutorialData[savedataIndex] = savedata;
            }

            // Blocked objects are restored first, then time, and only then is the canvas hidden.
            UnregisterBlockedObjects();
            SetTime(true);
            gameObject.SetActive(false);

            if (AutoDestroy) { Destroy(gameObject); }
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
            // Replaced with an empty dictionary so the next Play records fresh states.
            m_blockedObjects = new Dictionary<DimBlockedObject, bool>();
        }

        private void SetTime(bool enable)
        {
            // Without an active TimeManager nothing is paused or restored.
            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();
            if (timeManager != null)
            {
                if (!enable)
                {
                    // Only the pause path saves the state; the resume path writes back whatever
                    // was last saved, so pause and resume must alternate.
                    m_timeState = timeManager.enabled;
                    timeManager.enabled = false;
                    return;
                }
                timeManager.enabled = m_timeState;
            }
        }

        private bool CanReceiveInput()
        {
            return
                !CanvasFader.Instance.gameObject.activeInHierarchy &&
                FindObjectOfType<TransportFader>() == null;
        }
    }
}
