/*
 * Runs one battle scene from setup to the result screen. Start is a coroutine that resolves the
 * stage ID, builds one UI document per loaded document in a row along the x axis, and sets the
 * timer from the document count. It then plays any opening dialog, fade and tutorial, starts the
 * AI and switches state to Playing. While Playing, Update counts the timer down and ends the
 * battle on time-out, on a score gap reaching BattleSettings.winningGap, or when every document is
 * fully answered. RegisterScore takes answers from both player and enemy, and GameOver fades the
 * music before ShowLvComplete hides the battle UI and shows the result.
 */
using DG.Tweening;
using Grammarian.Document;
using Grammarian.Gameplay;
using Grammarian.Battle.UI;
using Grammarian.UI;
using Grammarian.InputSystem;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Grammarian.Battle.Gameplay
{
    public class BattleManager : MonoBehaviour
    {
        /// <summary>
        /// Update and RegisterScore act only in Playing; UpdatePauseState swaps Playing and Paused
        /// to follow the pause UI, and nothing in this class leaves GameOver once it is set.
        /// </summary>
        public enum State
        {
            None = 0,
            Playing = 1,
            Paused = 2,
            GameOver = 3,
        }

        [SerializeField] public State state = State.None;

        [SerializeField] DocumentAssets m_docAssets;
        [SerializeField] BattleAssets m_battleAssets;

        [Header("battle documents")]
        [SerializeField] private UIBattleDocFTW m_ftwPrefab;
        [SerializeField] private UIBattleDocCT m_ctPrefab;

        [Header("UI elements")]
        [SerializeField] private CanvasTutorial m_tutorialPrefab;
        [SerializeField] private UIBriefing m_briefingUI;
        [SerializeField] private UIBattleProgress m_progressUI;
        [SerializeField] private UIBattleDialog m_battleDialog;
        [SerializeField] private UIDialog m_UIDialog;
        [SerializeField] private UILvComplete m_UILvComplete;
        [SerializeField] UIDim m_topDim;
        [SerializeField] Transform m_bottomUI;
        [SerializeField] Transform m_enemyView;
        [SerializeField] Transform m_initialPosition;
        [SerializeField] AudioSource m_bgmSource;

        [Header("debugging")]
        public List<UIBattleDocument> documents = new List<UIBattleDocument>();
        [SerializeField] Camera m_camera;
        [SerializeField] private bool m_usePlayerParameters = false;
        /// <summary>
        /// Used as given unless m_usePlayerParameters is set, in which case InitializeStageID
        /// replaces it with the saved current stage before anything reads it.
        /// </summary>
        [SerializeField] private string m_stageID = "1.0";

        [SerializeField] string m_officeName;
        /// <summary>
        /// Builds an Odin dropdown list of every office display name in OfficeSettings, with each
        /// name as both label and value.
        /// </summary>
        ValueDropdownList<string> OfficeNames
        {
            get
            {
                ValueDropdownList<string> list = new ValueDropdownList<string>();
                foreach (OfficeSettings.OfficeData officeData in OfficeSettings.Instance.officeData)
                {
                    list.Add(officeData.displayName, officeData.displayName);
                }
                return list;
            }
        }

        [SerializeField] public float playerScore = 0f;
        [SerializeField] public float enemyScore = 0f;

        AIRuntime m_AIManager;
        ComboManager m_comboManager;
        CanvasPlayer m_canvasPlayer;
        [SerializeField] private RewiredPlayerAction m_pauseAction;

        /// <summary>
        /// Index into documents of the document the camera shows; ViewDowcument checks the range
        /// before changing it.
        /// </summary>
        private int m_sIndex = 0;
        private float m_timer = 0f;
        /// <summary>
        /// World x distance between neighbouring battle documents; document i sits at the initial x
        /// plus i times this.
        /// </summary>
        private const float M_DOC_XSPACING = 100f;
        [SerializeField] float m_lvCompleteDelay = 2f;

        public int CurrentDocumentIndex { get { return m_sIndex; } }
        public ComboManager ComboManager { get { return m_comboManager; } }
        public AIRuntime AIManager { get { return m_AIManager; } }
        public UIDialog UIDialog { get { return m_UIDialog; } }
        public AudioSource BGMSource { get { return m_bgmSource; } }
        public UIBriefing BriefingUI { get { return m_briefingUI; } }
        public float RemainingTime { get { return m_timer; } }
        /// <summary>
        /// Total battle time for all documents together, set once by InitializeTime.
        /// </summary>
        public float MaxTimer { get; private set; }
        /// <summary>
        /// Indexes documents directly with no range check; ViewDowcument validates an index before
        /// storing it in m_sIndex.
        /// </summary>
        private UIBattleDocument M_SelectedDocument { get { return documents[m_sIndex]; } }
        public int GetLevelIntID() { return StageInfo.Instance.GetIntID(m_stageID); }
        public int GetLevelIndex() { return StageInfo.Instance.GetIndex(m_stageID); }

        /// <summary>
        /// Runs as a coroutine, so the battle reaches Playing only after every setup step below has
        /// finished, including the waits for dialog, fader and tutorial.
        /// </summary>
        IEnumerator Start()
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();

            InitializeStageID();
            InitializeUI();

            // The background is chosen by the office display name for this stage; if no
            // BattleBackground exists, the call is skipped.
            FindObjectOfType<Battle.UI.BattleBackground>()?.SetBackground(OfficeSettings.Instance.GetDisplayName(m_stageID));

            m_battleDialog.gameObject.SetActive(false);
            m_progressUI.gameObject.SetActive(false);
            m_bottomUI.gameObject.SetActive(false);
            m_enemyView.gameObject.SetActive(false);
            // Pauses the persistent music player so that only this battle's own BGM plays.
            PersistentObject<PlayerManager>.GetActiveObject().GetComponent<MusicManager>().Pause();
            m_bgmSource.Play();

            // InitializeTime depends on this list being filled first, because the timer is scaled
            // by the document count.
            documents = PopulateDocumentUIs();
            m_comboManager = this.GetComponent<ComboManager>();
            m_AIManager = GetComponent<AIRuntime>();
            m_sIndex = 0;
            InitializeTime();
            InitializeBriefing();

            // Waits three frames before hiding the documents; they stay hidden through any opening
            // dialog.
            for (int i = 0; i < 3; ++i) yield return fWaiter;
            SetDocuments(false);

            UIDialog.TriggerType triggerType = UIDialog.TriggerType.BeginBattle;
            // A dialog plays only if one exists for this stage at battle start and it names a
            // non-empty board.
            if (m_UIDialog.HasDialog(m_stageID, triggerType, true))
            {
                string boardName = m_UIDialog.GetBoardName(m_stageID, triggerType);
                if(!string.IsNullOrEmpty(boardName))
                {
                    yield return StartCoroutine(IE_StartDialog(boardName));
                    // Re-applies the hidden state of the player canvas after the dialog; the pause
                    // button is still shown.
                    SetPlayerUIs(false);
                }
            }

            
            m_battleDialog.gameObject.SetActive(true);
            m_progressUI.gameObject.SetActive(true);
            m_bottomUI.gameObject.SetActive(true);
            m_enemyView.gameObject.SetActive(true);
            SetDocuments(true);

            // Highlights are switched off one frame after the documents are re-enabled, so none is
            // active until ViewDowcument enables the selected one.
            yield return fWaiter;

            for (int i = 0; i < documents.Count; ++i)documents[i].WordHighlight?.Disable();
            
            FaderBeginBattle beginFader = FindObjectOfType<FaderBeginBattle>();
            // Waits for the opening fader to finish, if one is present and active.
            while (beginFader != null && beginFader.gameObject.activeInHierarchy)
            {
                yield return fWaiter;
            }

            if(CanvasTutorial.HasTutorial(CanvasTutorial.Type.Battle))
            {
                yield return StartCoroutine(IE_BattleTutorial());
            }

            // Clears any values left in the serialized score fields before the battle begins.
            playerScore = 0f;
            enemyScore = 0f;
            
            yield return new WaitForSeconds(1f);
            // Moves the camera to the first document and enables its highlight before the AI
            // starts and state becomes Playing.
            ViewDowcument(m_sIndex);
            InitializeAI();
            state = State.Playing;
        }

        void InitializeStageID()
        {
            if (m_usePlayerParameters)
            {
                m_stageID = SavegameManager.Instance.data.currentStage;
            }
        }

        void InitializeUI()
        {
            SetPlayerUIs(false);
            m_battleDialog.Initialize(m_stageID);
        }
        /// <summary>
        /// Shows or hides the player canvas controls, but the pause button is always shown whatever
        /// enabled is. This also caches the canvas in m_canvasPlayer, which Update,
        /// UpdatePauseState and GameOver use later.
        /// </summary>
        void SetPlayerUIs(bool enabled)
        {
            m_canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            if (m_canvasPlayer != null)
            {
                m_canvasPlayer.bagButton.gameObject.SetActive(enabled);
                m_canvasPlayer.exitButton.gameObject.SetActive(enabled);
                m_canvasPlayer.doneButton.gameObject.SetActive(enabled);
                m_canvasPlayer.musicButton.gameObject.SetActive(enabled);
                m_canvasPlayer.pauseButton.gameObject.SetActive(true);
                m_canvasPlayer.shopButton.gameObject.SetActive(enabled);
                m_canvasPlayer.sleepButton.gameObject.SetActive(enabled);
                m_canvasPlayer.cardTransform.gameObject.SetActive(enabled);
                m_canvasPlayer.smartWatchUI.gameObject.SetActive(enabled);
            }
        }
        /// <summary>
        /// Fetches AIRuntime and gives it the stage and the documents; any exception thrown here is
        /// caught and dropped.
        /// </summary>
        void InitializeAI()
        {
            try
            {
                m_AIManager = GetComponent<AIRuntime>();
                m_AIManager.Initialize(m_stageID);
                m_AIManager.InitializeDocuments(documents);
            }
            catch { }
        }
        void InitializeTime()
        {
            // Sets both tick values on the shared TimeManager to zero for the battle.
            PersistentObject<TimeManager>.GetActiveObject().SetTickSettings(new GameplaySettings.TimeSettings { minutePerTick = 0, tickInSecond = 0f });
            // For example, with durationPerDocument 30 and 4 documents, MaxTimer and the starting
            // timer are both 120 seconds.
            MaxTimer = (BattleSettings.Instance.durationPerDocument * documents.Count);
            m_timer = MaxTimer;
        }
        /// <summary>
        /// Creates UI documents in the order normal, story, then consequential; uiDocIndex runs
        /// across all three groups, so each document gets its own x slot. The local documents list
        /// here shadows the field.
        /// </summary>
        List<UIBattleDocument> PopulateDocumentUIs()
        {
            List<UIBattleDocument> uiDocs = new List<UIBattleDocument>();

            // The count comes from GameplaySettings for this level's index and is passed to
            // DocumentAssets along with the level's integer ID.
            int documentCount = GameplaySettings.Instance.document.GetDocumentCount(GetLevelIndex());

            List<GDocument> documents;
            List<GDocument> storyDocuments;
            List<CGDocument> cgDocuments;
            m_docAssets.GetDocuments(GetLevelIntID(), documentCount, out documents, out storyDocuments, out cgDocuments, false, false);

            int uiDocIndex = 0;
            foreach (GDocument doc in documents)
            {
                UIBattleDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Normal, uiDocIndex, doc.options.Count);
                uiDocs.Add(uiDoc); uiDocIndex++;
            }
            foreach (GDocument doc in storyDocuments)
            {
                UIBattleDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Story, uiDocIndex, doc.options.Count);
                uiDocs.Add(uiDoc); uiDocIndex++;
            }
            foreach (GDocument doc in cgDocuments)
            {
                UIBattleDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Consequential, uiDocIndex, doc.options.Count);
                uiDocs.Add(uiDoc); uiDocIndex++;
            }
            return uiDocs;
        }
        UIBattleDocument InstantiateUIDocument(GDocument doc, UIDocument.UIType uiType, int index, int questionCount)
        {
            // Each document is given its own option count as its question count.
            UIBattleDocument uiDoc = Instantiate(GetDocumentPrefab(doc.documentType, uiType));
            uiDoc.Initialize(doc, questionCount);
            // Names the object from its type, ID and subject, for example [CT_12]Subject.
            uiDoc.name = string.Format("[{0}_{1}]{2}", doc.documentType.ToString(), doc.documentID, doc.subject);
            // Documents share y, z and rotation with m_initialPosition; with index 2, the x is the
            // initial x plus 200.
            Vector3 pos = new Vector3(m_initialPosition.position.x + index * M_DOC_XSPACING, m_initialPosition.position.y, m_initialPosition.position.z);
            uiDoc.transform.position = pos;
            uiDoc.transform.rotation = m_initialPosition.rotation;
            uiDoc.GetComponent<Canvas>().worldCamera = Camera.main;
            return uiDoc;
        }
        UIBattleDocument GetDocumentPrefab(DocumentType documentType, UIDocument.UIType uiType)
        {
            // CT documents use the CT prefab, and every other type uses the FTW prefab.
            if (documentType == DocumentType.CT) return m_ctPrefab;
            else return m_ftwPrefab;
        }

        void InitializeBriefing()
        {
            int levelIndex = StageInfo.Instance.GetIndex(m_stageID);
            int brifefIndex = StageInfo.Instance.GetIndex(SavegameManager.Instance.data.unlockedBrief);
            // Picks whichever stage has the later index: with stage index 5 and unlocked brief
            // index 3, the briefing opens at this stage; otherwise it opens at the unlocked brief.
            string briefingLevel = levelIndex > brifefIndex ? m_stageID : SavegameManager.Instance.data.unlockedBrief;
            m_briefingUI.Initialize(briefingLevel);

            foreach(UIBattleDocument doc in documents)
            {
                // Each document's briefing button opens the briefing entry named by that document.
                doc.briefingButton.onClick.AddListener(() => ShowBriefing(doc.Document.briefingID));
            }
        }

        public void NextDocument()
        {
            // Wraps around: with 3 documents, index 2 goes to 0.
            int index = m_sIndex >= documents.Count - 1 ? 0 : m_sIndex + 1;
            ViewDowcument(index);
        }
        public void PreviousDocument()
        {
            // Wraps the other way: index 0 goes to the last document.
            int index = m_sIndex <= 0 ? documents.Count - 1 : m_sIndex - 1;
            ViewDowcument(index);
        }

        public void ViewDowcument(int index)
        {
            // Out-of-range indices are ignored, which also covers an empty document list.
            if (index < 0 || index >= documents.Count) return;
            m_sIndex = index;
            // Only the camera's x moves, to line up with the selected document; y and z stay where
            // they are.
            m_camera.transform.position = new Vector3(M_SelectedDocument.transform.position.x, m_camera.transform.position.y, m_camera.transform.position.z);
            // Turns every highlight off before enabling the selected one, so at most one document
            // is highlighted.
            foreach (UIBattleDocument doc in documents)doc.WordHighlight?.Disable();
            M_SelectedDocument.WordHighlight?.Enable();
        }

        /// <summary>
        /// Opens the briefing over a dimmed screen and disables the AI until CloseBriefing runs.
        /// Both the dim's back event and the close button lead to CloseBriefing, which clears those
        /// listeners again.
        /// </summary>
        public void ShowBriefing(string briefingID)
        {
            m_topDim.gameObject.SetActive(true);
            m_topDim.onBack.RemoveAllListeners();
            m_topDim.onBack.AddListener(CloseBriefing);
            m_briefingUI.closeButton.onClick.AddListener(CloseBriefing);
            m_briefingUI.Show(briefingID);
            m_AIManager.enabled = false;
        }
        public void CloseBriefing()
        {
            m_topDim.onBack.RemoveAllListeners();
            m_topDim.gameObject.SetActive(false);
            m_briefingUI.closeButton.onClick.RemoveAllListeners();
            m_briefingUI.Close();
            m_AIManager.enabled = true;
        }

        public void RegisterScore(AnswerFeedback answer, Vector3? clickPosition = null)
        {
            if (state != State.Playing) return;
            // Unknown feedback, and answers with no caller, are ignored and neither scored nor
            // shown.
            if (answer.feedbackCode == AnswerFeedback.UNKNOWN_CODE || answer.caller == PlayerType.None) return;
            // The combo bonus applies only to positive player scores once the combo reaches
            // minCombo: with minCombo 3, combo 5 and comboBonus 2, the answer gains (1 + 5 - 3) *
            // 2 = 6.
            if (answer.score > 0f && answer.caller == PlayerType.Player && m_comboManager.combo >= BattleSettings.Instance.minCombo)
            {
                answer.score += (1 + m_comboManager.combo - BattleSettings.Instance.minCombo) * BattleSettings.Instance.comboBonus;
            }
            // Only Player and Enemy answers change a score.
            switch (answer.caller)
            {
                case PlayerType.Player: playerScore += answer.score; break;
                case PlayerType.Enemy: enemyScore += answer.score; break;
            }
            m_battleDialog?.ShowDialog(answer.caller, answer.feedbackCode);
            // The progress bar gets both totals and the winning gap, plus the click position when
            // one is given.
            m_progressUI?.UpdateProgress(playerScore, enemyScore, BattleSettings.Instance.winningGap, clickPosition);
        }
       
        private void Update()
        {
            // Runs before the Playing check so that a Paused battle can return to Playing when the
            // pause UI closes.
            UpdatePauseState();
            if (state != State.Playing) return;

            if (m_pauseAction.IsButtonDown() && UIPause.CanPause())
            {
                // Opening the pause UI does not change state here; UpdatePauseState sees the open
                // UI on the next frame and pauses.
                m_canvasPlayer.pauseUI.Open();
                return;
            }
            // Counts down only while playing, so the intro and pauses do not use it up.
            m_timer = Mathf.Max(0f, m_timer - Time.deltaTime);
            // Any one of three conditions ends the battle: the timer at zero, a score gap of at
            // least winningGap (for example 10 against 3 with a gap of 7), or every document
            // answered.
            if (m_timer <= 0f || Math.Abs(playerScore - enemyScore) >= BattleSettings.Instance.winningGap || AllDocumentsAreAnswered())
            {
                GameOver();
            }
        }

        private bool AllDocumentsAreAnswered()
        {
            foreach (UIBattleDocument ud in documents)
            {
                // A document counts as answered only when its Progress reaches 1; an empty list
                // counts as all answered.
                if (ud.Progress < 1f) return false;
            }
            return true;
        }

        private void UpdatePauseState()
        {
            // Mirrors the pause UI: while it is active, the AI is disabled and state is Paused,
            // and closing it re-enables the AI and returns to Playing. Other states are left
            // alone.
            if(state == State.Playing && m_canvasPlayer.pauseUI.gameObject.activeInHierarchy)
            {
                m_AIManager.enabled = false;
                state = State.Paused;
            }
            else if(state == State.Paused && !m_canvasPlayer.pauseUI.gameObject.activeInHierarchy)
            {
                m_AIManager.enabled = true;
                state = State.Playing;
            }
        }

        /// <summary>
        /// Stops play at once, disables the AI and hides the pause button, then fades the BGM to
        /// 0.15 volume over 2 seconds; the result screen appears only when the fade completes.
        /// </summary>
        public void GameOver()
        {
            state = State.GameOver;
            m_AIManager.enabled = false;
            m_canvasPlayer.pauseButton.gameObject.SetActive(false);
            m_bgmSource.DOFade(0.15f, 2f).OnComplete(ShowLvComplete);
            foreach (UIBattleDocument doc in documents) doc.WordHighlight?.Disable();
        }
        private void ShowLvComplete()
        {
            m_battleDialog.gameObject.SetActive(false);
            m_progressUI.gameObject.SetActive(false);
            m_enemyView.gameObject.SetActive(false);
            FindObjectOfType<UICombo>()?.gameObject.SetActive(false);
            SetDocuments(false);
            m_bottomUI.gameObject.SetActive(false);
            // Enemy data for this stage and the player portrait are passed to the result screen
            // together with both final scores.
            BattleAssets.EnemyData enemyData = m_battleAssets.GetEnemyData(m_stageID);
            m_canvasPlayer.pauseButton.gameObject.SetActive(false);
            m_UILvComplete.Show(m_stageID, playerScore, enemyScore, enemyData, m_battleAssets.PlayerPortrait);
        }

        private void SetDocuments(bool enabled)
        {
            foreach (UIBattleDocument doc in documents) doc.gameObject.SetActive(enabled);
        }
        /// <summary>
        /// Starts the dialog board and waits until both the dialog and the shared CanvasFader are
        /// inactive, then waits one more frame.
        /// </summary>
        private IEnumerator IE_StartDialog(string boardName)
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();

            m_UIDialog.Play(boardName, null);
            while (CanvasFader.Instance.gameObject.activeInHierarchy || m_UIDialog.gameObject.activeInHierarchy)
            {
                yield return fWaiter;
            }
            yield return fWaiter;
        }
        /// <summary>
        /// Creates a tutorial canvas with AutoDestroy set and waits a frame before and after
        /// starting it. It then waits until CanvasTutorial.IsOpened is false, and one second more,
        /// before setup continues.
        /// </summary>
        private IEnumerator IE_BattleTutorial()
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();
            CanvasTutorial canvasTutorial = Instantiate(m_tutorialPrefab);
            canvasTutorial.AutoDestroy = true;
            yield return fWaiter;

            canvasTutorial.Play(CanvasTutorial.Type.Battle);
            yield return fWaiter;

            while (CanvasTutorial.IsOpened)
            {
                yield return fWaiter;
            }
            yield return new WaitForSeconds(1f);
        }
    }

}
