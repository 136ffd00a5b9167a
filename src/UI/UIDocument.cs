/*
 * Base window for a gameplay document in one of two modes: on the desk, where it can be dragged
 * and clicked to open, or in the UI, where its text is interactive and scrollable. SetMode
 * switches components, panels and sorting layer, then a coroutine sets scrolling once the
 * interactive text is initialized. Initialize, which must follow Awake's gathering of canvas and
 * manager references, fills header texts, the objective line and the avatar from a GDocument. Desk
 * documents keep a saved sorting order that presses raise to the top, and subclasses override the
 * report and unanswered-word hooks and call the stamina and mood penalty helpers.
 */
#region Namespaces ----------------------------------------------------------

using Grammarian.Document;
using Grammarian.Gameplay;

using DG.Tweening;
using Rewired;
using Sirenix.OdinInspector;

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion ============================================================  ====



namespace Grammarian.UI
{
    // MonoBehaviour Class Definition ------------------------------------------
    public class UIDocument : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        #region Nested Types

        /// <summary>
        /// None turns off both desk and text interaction but still shows the UI panel, since
        /// SetMode tests only for Desk and UI.
        /// </summary>
        public enum Mode
        {
            None, UI, Desk
        }

        public enum UIType
        {
            Normal, Story, Consequential
        }

        [System.Serializable]
        public struct MinMax
        {
            public int min;
            public int max;

            /// <summary>
            /// Both bounds -1 mean no range was found; the base FindUnansweredWordIndex returns it.
            /// </summary>
            public static MinMax Null
            {
                get
                {
                    return new MinMax(){min = -1, max = -1};
                }
            }
        }

        /// <summary>
        /// Question counts for a document; the base GenerateReport returns all zeros.
        /// </summary>
        public struct ReportInfo
        {
            public int totalQuestion;
            public int correct;
            public int missed;
            public int wrong;
        }

        #endregion ============================================================


        #region Variables ---------------------------------------------------

        [Header("Components")]
        public HighlightManager highlightManager;
        public AvaTest          avatar;
        public TMP_Text         tmpText;
        public TMP_Text         objectiveText;
        public TMP_Text         subjectText;
        public TMP_Text         fromText;
        public TMP_Text         toText;
        public Button           briefingButton;
        public Image            deskPanelImage;
        public Image            uiPanelImage;
        public ScrollRect       scrollRect;

        //---

        [Header("Parameters")]
        public Mode             mode;
        public UIType           uiType;
        /// <summary>
        /// Total questions, shown as the denominator of the objective line.
        /// </summary>
        protected int           m_questionCount;
        protected CanvasGameplay m_gameCanvas;
        protected CanvasPlayer  m_playerCanvas;
        protected PlayerManager m_playerManager;
        protected ComboManager  m_comboManager;
        protected GDocument     m_doc;
        protected InteractableText m_interactableText;
        protected DraggableUI    m_draggable;
        protected Collider2D    m_collider;
        /// <summary>
        /// Sorting layer ids resolved by name in Awake and chosen by SetMode.
        /// </summary>
        int                     m_flatLayer;
        int                     m_uiLayer;
        Coroutine               m_refreshCoroutine;
        /// <summary>
        /// Saved desk stacking order; temporary SetSortingOrder calls leave it alone so
        /// ResetSortingOrder can return to it.
        /// </summary>
        int                     m_sortingOrder;
        /// <summary>
        /// Last applied text size setting; Update compares against it to reapply the font size only
        /// on change.
        /// </summary>
        TextSettings.Mode       m_sizeMode;
        HoverHighlight2         m_wordHighlight;
        
        //---

        #endregion ============================================================


        #region Properties
        //___________________________________________________________________________

        public Canvas Canvas { get; private set; }

        public GDocument Document
        {
            get
            {
                return m_doc;
            }
        }

        /// <summary>
        /// Desk pose recorded on each desk click just before the document is selected.
        /// </summary>
        public Vector3 LastDeskPos { get; private set; }
        public Quaternion LastDeskRot { get; private set; }
        public HoverHighlight2 WordHighlight => m_wordHighlight;

        #endregion ============================================================


        #region Methods
        //___________________________________________________________________________

        protected virtual void Awake()
        {
            Canvas = GetComponent<Canvas>();
            
            // A CanvasGameplay must exist in the scene, as its ComboManager is read below without
            // a null check.
            m_gameCanvas = FindObjectOfType<CanvasGameplay>();
            m_playerCanvas = PersistentObject<CanvasPlayer>.GetActiveObject();
            m_playerManager = PersistentObject<PlayerManager>.GetActiveObject();
            m_comboManager = m_gameCanvas.GetComponent<ComboManager>();
            m_interactableText = tmpText.GetComponent<InteractableText>();
            m_draggable = GetComponent<DraggableUI>();
            m_collider = GetComponent<Collider2D>();

            m_flatLayer = SortingLayer.NameToID("Flat");
            m_uiLayer = SortingLayer.NameToID("UI");
            // The canvas order set in the scene becomes the initial saved desk order.
            m_sortingOrder = Canvas.sortingOrder;
            m_wordHighlight = GetComponent<HoverHighlight2>();
        }

        protected virtual void Start()
        {
            
        }

        public virtual void Initialize(GDocument gDoc, int questionCount)
        {
            m_doc = gDoc;
            m_questionCount = questionCount;
            // m_doc and m_questionCount are assigned first because UpdateObjective reads both.
            UpdateObjective(0);
            subjectText.text = m_doc.subject;
            fromText.text = string.Format("From\t: {0}", m_doc.from);
            toText.text = string.Format("To\t: {0}", m_doc.to);
            avatar.gender = m_doc.gender;
            avatar.nameSeed = m_doc.from;
            avatar.GenerateAvatar();
        }

        public virtual void SetMode(Mode mode)
        {
            this.mode = mode;
            // Text interaction, the briefing button and vertical scroll work only in UI mode, the
            // collider and dragging only in Desk mode.
            m_interactableText.enabled = mode == Mode.UI;
            m_collider.enabled = mode == Mode.Desk;
            m_draggable.enabled = mode == Mode.Desk;
            // Desk documents draw on the Flat layer; UI and None draw on the UI layer.
            Canvas.sortingLayerID = mode == Mode.Desk ? m_flatLayer : m_uiLayer;

            deskPanelImage.gameObject.SetActive(mode == Mode.Desk);
            uiPanelImage.gameObject.SetActive(mode != Mode.Desk);
            briefingButton.enabled = mode == Mode.UI;
            scrollRect.vertical = mode == Mode.UI;

            // A refresh still pending from an earlier call is stopped so only the latest mode is
            // applied.
            if(m_refreshCoroutine != null) StopCoroutine(m_refreshCoroutine);
            if(this.mode == Mode.UI)
            {
                m_wordHighlight.Enable();
            }
            else
            {
                m_wordHighlight.Disable();
            }
            m_refreshCoroutine = StartCoroutine(IE_Refresh());
        }

        private IEnumerator IE_Refresh()
        {
            var frameWaiter = new WaitForEndOfFrame();

            // Waits frame by frame until the interactive text reports it is initialized, then one
            // more frame, before enabling the ScrollRect; outside UI mode it ends disabled.
            while(m_interactableText == null || !m_interactableText.IsInitialized)
            {
                yield return frameWaiter;
            }

            yield return frameWaiter;
            scrollRect.enabled = mode == Mode.UI;
            m_refreshCoroutine = null;
        }

        protected void UpdateObjective(int progress)
        {
            // Example: progress 2 with 5 questions gives the instruction followed by (2/5).
            objectiveText.text = string.Format("{0} ({1}/{2})", m_doc.instruction, progress, m_questionCount);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only desk documents restack on press.
            if(mode != Mode.Desk) return;
            var docs = m_gameCanvas.documents;
            // Brings this document to the top: each document above it drops one place and this one
            // takes documents.Count. Example: orders 1, 2, 3 and a press on 1 give the others 1
            // and 2 and this one 3.
            foreach(var otherDoc in docs)
            {
                if(otherDoc.m_sortingOrder > m_sortingOrder)
                {
                    otherDoc.SetSortingOrder(otherDoc.m_sortingOrder - 1, true);
                }
            }
            SetSortingOrder(m_gameCanvas.documents.Count, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(mode != Mode.Desk) return;
            // A click that ends a drag does not open the document.
            if(eventData.dragging) return;
            // The desk pose is stored before SelectDocument so callers can read it through
            // LastDeskPos and LastDeskRot.
            LastDeskPos = transform.position;
            LastDeskRot = transform.rotation;
            m_gameCanvas.SelectDocument(this);
        }

        public virtual ReportInfo GenerateReport()
        {
            return new ReportInfo();
        }

        public virtual MinMax FindUnansweredWordIndex()
        {
            return MinMax.Null;
        }

        public void SetSortingOrder(int value, bool saveValue = false)
        {
            Canvas.sortingOrder = value;
            // Without saveValue the change is temporary and ResetSortingOrder undoes it.
            if(saveValue) m_sortingOrder = value;
        }

        public void ResetSortingOrder()
        {
            Canvas.sortingOrder = m_sortingOrder;
        }

        protected virtual void Update()
        {
            // Checks the global text setting each frame; on the first frame the size is applied
            // only if the setting differs from the enum's default value.
            if(m_sizeMode != TextSettings.Instance.data.mode)
            {
                m_sizeMode = TextSettings.Instance.data.mode;
                SetFontSize(TextSettings.Instance.GetFontSize(m_sizeMode));
            }
        }

        public virtual void SetFontSize(float fontSize)
        {
            tmpText.fontSize = fontSize;
        }

        protected void ReducePlayerStaminaOnAnswering()
        {
            // Skipped when the player manager or player canvas was not found in Awake.
            if(m_playerManager == null || m_playerCanvas == null) return;

            m_playerManager.ReduceMediumStamina();
            // The low-stamina reminder shows at most once per save: only at or under the
            // threshold, when the player holds a stamina item and no reminder window is open; the
            // flag then blocks repeats.
            if(!SavegameManager.Instance.data.reminderTriggers.lowStamina && 
                m_playerManager.stamina <= ReminderAssets.Instance.lowStaminaThreshold && 
                m_playerCanvas.inventoryUI.HasStaminaInventory() &&
                !m_playerCanvas.reminderWindow.gameObject.activeInHierarchy)
            {
                m_playerCanvas.reminderWindow.Show(ReminderAssets.Instance.whenLowStaminaOccur);
                SavegameManager.Instance.data.reminderTriggers.lowStamina = true;
            }
        }

        protected void ReducePlayerMoodOnBruteAnswering()
        {
            if(m_playerManager == null || m_playerCanvas == null || m_gameCanvas == null) return;

            // The configured penalty is subtracted from mood.
            m_playerManager.AddMood(-GameplaySettings.Instance.bruteAnswer.moodPenalty);
            // The brute-answer reminder is shown once per save unless a reminder window is already
            // open.
            if(!SavegameManager.Instance.data.reminderTriggers.bruteAnswer &&
                !m_playerCanvas.reminderWindow.gameObject.activeInHierarchy)
            {
                m_playerCanvas.reminderWindow.Show(ReminderAssets.Instance.bruteAnswerOccur);
                SavegameManager.Instance.data.reminderTriggers.bruteAnswer = true;
            }
            // The low-mood reminder follows the same once-per-save rule, checked after the
            // brute-answer reminder, and is skipped whenever the reminder window is active at that
            // moment.
            if(!SavegameManager.Instance.data.reminderTriggers.lowMood && 
                m_playerManager.mood <= ReminderAssets.Instance.lowMoodThreshold && 
                m_playerCanvas.inventoryUI.HasMoodInventory() &&
                !m_playerCanvas.reminderWindow.gameObject.activeInHierarchy)
            {
                m_playerCanvas.reminderWindow.Show(ReminderAssets.Instance.whenLowMoodOccur);
                SavegameManager.Instance.data.reminderTriggers.lowMood = true;
            }
        }

        #endregion ============================================================
    }  // End class -------------------------------------------------------

}  // End namespace ----------------------------------------------------------
