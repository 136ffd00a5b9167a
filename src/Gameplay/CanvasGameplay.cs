/*
 * Runs one office workday scene: it spawns the day's documents on a desk, sets the clock between a
 * start and an end time, and takes the player through the opening dialog, tutorials and play until
 * the day ends. Start runs setup in a fixed order and keeps the clock stopped until PlayGame,
 * after which Update watches for the end of the day, the early timeout warning and the pause
 * input. Documents move between the desk and the reading position with paired position and
 * rotation tweens. m_activeDoc and the dim overlay's back handler track the open document, and the
 * briefing and procrastination flows share them. Each clock tick runs the mood check, which may
 * stop time and jump it forward. Ending the day, by popup or by running out of time, stops the
 * clock, returns any open document to the desk, posts leaderboard data and opens the score panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;

using Rewired;
using Grammarian.Document;
using Grammarian.DeskObject;
using Grammarian.UI;
using Grammarian.InputSystem;
using Grammarian.Data;
using Grammarian.Brirelin;

namespace Grammarian.Gameplay {
	public class CanvasGameplay : MonoBehaviour {
		[Header("Assets")]
		public DocumentAssets documentAssets;
		
		public ProcrastinationAssets procrastinationAssets;
		public UIDocumentFTW normalFTWPrefab;
		public UIDocumentFTW storyFTWPrefab;
		public UIDocumentFTW consequentialFTWPrefab;
		public UIDocumentCT normalCTPrefab;
		public UIDocumentCT storyCTPrefab;
		public UIDocumentCT consequentialCTPrefab;
		public CanvasTutorial tutorialPrefab;
		public DocumentNotif documentNotifPrefab;
		
		[Header("Components")]
		public UIBriefing briefingUI;
		public UIDim dimUI;
		public UIDialog dialogUI;
		public UIProcrastination procrastinationUI;
		public SleepDim sleepDim;
		
		public Transform docUIPos;
		public Transform docDeskPos;
		public Transform buttonGuide;

        [Header("Parameters")]
		public State state;
        /// <summary>
        /// Percentage of the workday, counted back from EndingTime, at which the smart watch
        /// timeout flag is raised. InitializeTime turns it into m_timeout.
        /// </summary>
        [Range(1,100), Tooltip("higher value = earlier.")]
        public float timeoutThreshold = 15;
		public RewiredPlayerAction pauseAction;
        
        public bool useStageSaveData;
        public string stageID;

        public bool useArrivalTime;
        public string startingTime;
        public string endingTime;

        [Header("Sound")]
        public AudioReferer scoreboardMenuOpen;
        public AudioReferer timeoutSound;
        public AudioReferer exitOfficeConfirmSound;

        public enum State { None, Playing, GameOver }
        const float M_DOCTRANSITIONDURATION = 0.5f;

		CanvasPlayer m_playerCanvas;
		TimeManager m_timeManager;
		
		/// <summary>
		/// Index into documents of the document open in reading mode, or -1 when none is. It is set
		/// only once the selection tween finishes.
		/// </summary>
		int m_activeDoc;
		Tweener m_docPosTweener;
		Tweener m_docRotTweener;

		/// <summary>
		/// Clock time at which the timeout flag is raised. After it fires, Update pushes it 99 days
		/// ahead so it cannot fire again.
		/// </summary>
		DateTime m_timeout;

        /// <summary>
        /// Mood check times still waiting to be handled. MoodCheckUpdate drops each entry once the
        /// clock passes it.
        /// </summary>
        List<DateTime> m_moodCheckingTime;
		
		/// <summary>
		/// Static, so the value stays across scene loads. It is used as the start time only when
		/// useArrivalTime is set.
		/// </summary>
		public static DateTime TransportArrival { get; set; }
		public DateTime StartingTime { get; private set; }
		public DateTime EndingTime { get; private set; }
		public List<UIDocument> documents;
		public Canvas Canvas { get; private set; }

        /// <summary>
        /// Runs before Start, so the stageID from the save data is already in place when documents,
        /// briefing and levels are resolved.
        /// </summary>
        void Awake() {
            m_playerCanvas = PersistentObject<CanvasPlayer>.GetActiveObject();
			m_activeDoc = -1;
            m_moodCheckingTime = GameplaySettings.Instance.mood.GetCheckingTime();
            Canvas = GetComponent<Canvas>();

            if (useStageSaveData)
                stageID = SavegameManager.Instance.data.currentStage;
        }

		/// <summary>
		/// Setup is a coroutine so that play waits for the opening dialog, the screen fader, the
		/// office tutorial and any TransportFader before the clock starts.
		/// </summary>
		IEnumerator Start() {
            state = State.None;

			// Documents must exist before InitializeBriefing adds listeners to their briefing
			// buttons. InitializeTime must run before InitializeUI, which repaints the progress
			// bar from m_timeManager.
			InitializeDocuments();
			InitializeBriefing();
			InitializeTime();
			InitializeUI();

			// InitializeTime only configures the clock, so it is held still here until PlayGame
			// enables it.
			m_timeManager.enabled = false;

			var fWaiter = new WaitForEndOfFrame();

            // When a begin-office dialog board exists, the dialog coroutine also waits for the
            // fader. Otherwise only the fader is awaited.
            if (dialogUI.HasDialog(stageID, UIDialog.TriggerType.BeginOffice, true)) {
                string boardName = dialogUI.GetBoardName(stageID, UIDialog.TriggerType.BeginOffice);
                if (!string.IsNullOrEmpty(boardName)) {
                    yield return StartCoroutine(IE_StartDialog(boardName));
                }
            }
            else {
                while (CanvasFader.Instance.gameObject.activeInHierarchy) {
                    yield return fWaiter;
                }
            }

            if (CanvasTutorial.HasTutorial(CanvasTutorial.Type.Office)) {
                yield return StartCoroutine(IE_OfficeTutorial());
            }

			TransportFader transportFader = FindObjectOfType<TransportFader>();
			while (transportFader != null) {
				yield return fWaiter;
			}

			yield return fWaiter;

			// The mood check is subscribed only after play starts, so no check runs during the
			// dialog or tutorial.
			PlayGame();

			m_timeManager.OnTicking += MoodCheckUpdate;
		}

        IEnumerator IE_StartDialog(string boardName) {
            var fWaiter = new WaitForEndOfFrame();

            dialogUI.Play(boardName, null);
            // Both the fader and the dialog must be inactive before play continues. One extra
            // frame follows so their closing settles.
            while (CanvasFader.Instance.gameObject.activeInHierarchy || dialogUI.gameObject.activeInHierarchy) {
                yield return fWaiter;
            }

            yield return fWaiter;
        }

        IEnumerator IE_OfficeTutorial() {
            var fWaiter = new WaitForEndOfFrame();

            // The tutorial is played one frame after it is instantiated. The coroutine then polls
            // IsOpened until the player closes it.
            CanvasTutorial canvasTutorial = Instantiate(tutorialPrefab);
            canvasTutorial.AutoDestroy = true;

            yield return fWaiter;

            canvasTutorial.Play(CanvasTutorial.Type.Office);

            yield return fWaiter;

            while (CanvasTutorial.IsOpened) {
                yield return fWaiter;
            }

            yield return fWaiter;
        }

        IEnumerator IE_DocumentTutorial() {
            // State None stops Update from handling the end of day, pause and timeout while the
            // document tutorial is shown. The shared clock is stopped as well.
            state = State.None;

            var fWaiter = new WaitForEndOfFrame();

            CanvasTutorial canvasTutorial = Instantiate(tutorialPrefab);
            canvasTutorial.AutoDestroy = true;

            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();
            timeManager.enabled = false;

            yield return fWaiter;

            canvasTutorial.Play(CanvasTutorial.Type.Document);

            yield return fWaiter;

            while (CanvasTutorial.IsOpened) {
                yield return fWaiter;
            }

            // Play and the clock resume one second after the tutorial closes.
            yield return new WaitForSeconds(1f);

            state = State.Playing;
            timeManager.enabled = true;
        }

		/// <summary>
		/// Clears the player canvas buttons and the tick subscription so the persistent objects
		/// stop calling into this destroyed scene object.
		/// </summary>
		void OnDestroy() {
            if (m_playerCanvas != null) {
                m_playerCanvas.exitButton.onClick.RemoveAllListeners();
                m_playerCanvas.doneButton.onClick.RemoveAllListeners();
            }

			if (m_timeManager != null)
				m_timeManager.OnTicking -= MoodCheckUpdate;
		}

		void InitializeUI() {
            FindObjectOfType<CanvasLvComplete>().SetMode(CanvasLvComplete.Mode.None);
            m_playerCanvas.GetComponent<Canvas>().worldCamera = Camera.main;

			m_playerCanvas.bagButton.gameObject.SetActive(true);
			m_playerCanvas.musicButton.gameObject.SetActive(true);
			m_playerCanvas.shopButton.gameObject.SetActive(false);
			m_playerCanvas.sleepButton.gameObject.SetActive(false);

			m_playerCanvas.exitButton.gameObject.SetActive(true);
			m_playerCanvas.doneButton.gameObject.SetActive(false);
			m_playerCanvas.pauseButton.gameObject.SetActive(true);
			m_playerCanvas.cardTransform.gameObject.SetActive(true);
            m_playerCanvas.smartWatchUI.gameObject.SetActive(true);

            // The player canvas persists across scenes, so listeners from earlier scenes are
            // cleared before this scene's handlers are added.
            m_playerCanvas.exitButton.onClick.RemoveAllListeners();
            m_playerCanvas.exitButton.onClick.AddListener(DisplayForcedEndGamePopup);
            
            m_playerCanvas.doneButton.onClick.RemoveAllListeners();
            m_playerCanvas.doneButton.onClick.AddListener(DisplayEndGamePopup);

            // Looked up again through the persistent object and includes inactive children, so the
            // bar is painted even while it is hidden.
            var uiProgress = PersistentObject<CanvasPlayer>.GetActiveObject().GetComponentInChildren<UITimeProgress>(true);
            uiProgress.Repaint(m_timeManager);
		}
		
		void InitializeDocuments() {
			PopulateDocumentUI();
		}

		void InitializeTime() {
            // With useArrivalTime the day starts at the stored transport arrival time. Otherwise
            // the configured text is parsed.
            this.StartingTime = useArrivalTime ? TransportArrival : TimeManager.ParseTime(startingTime);
            this.EndingTime = TimeManager.ParseTime(endingTime);

            m_timeManager = PersistentObject<TimeManager>.GetActiveObject();
            m_timeManager.SetTickSettings(OfficeSettings.Instance.GetTimeSettings());
            m_timeManager.SetTime(this.StartingTime);
            
            // Example: start 09:00, end 17:00, threshold 15 gives 480 minutes × 85 / 100 = 408
            // minutes. m_timeout becomes 15:48, built from only the start's hour and minute on a
            // fresh DateTime.
            var diff = this.EndingTime.Subtract(this.StartingTime);
            m_timeout = new DateTime(); 
            m_timeout = m_timeout.AddHours(this.StartingTime.Hour);
            m_timeout = m_timeout.AddMinutes(this.StartingTime.Minute);
            m_timeout = m_timeout.AddMinutes(diff.TotalMinutes * (100f-timeoutThreshold) / 100d);
        }

        void InitializeBriefing() {
            int requestStageIndex = StageInfo.Instance.GetIndex(stageID);
            int unlockedStageIndex = StageInfo.Instance.GetIndex(SavegameManager.Instance.data.unlockedBrief);

            // Uses the requested stage's briefing if that stage lies beyond the unlocked briefing.
            // Example: requested index 3 and unlocked index 2 give stageID, while requested index
            // 1 gives the unlocked briefing.
            string briefingID = requestStageIndex > unlockedStageIndex ? stageID : SavegameManager.Instance.data.unlockedBrief;
            briefingUI.Initialize(briefingID);

			// Each listener captures its own doc, so every button opens the briefing named by that
			// document.
			foreach (UIDocument doc in documents) {
				doc.briefingButton.onClick.AddListener(() => {
					ShowBriefing(doc.Document.briefingID);
				});
			}
		}
		
		void PopulateDocumentUI() {
            int docCount = GameplaySettings.Instance.document.GetDocumentCount(GetLevelIndex());

            List<GDocument> faceToWork, storyDocs;
            List<CGDocument> consequentialDocs;
            documentAssets.GetDocuments(GetLevelIntID(), docCount, out faceToWork, out storyDocs, out consequentialDocs, true, true);

            documents = new List<UIDocument>();
			// One counter runs across all three lists in order: face-to-work, then story, then
			// consequential. Example: with two normal documents, the first story document gets
			// index 2, sorting order 3 and a desk x offset of 5.
			int i =  0;
			foreach (GDocument doc in faceToWork) {
				UIDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Normal, i, doc.options.Count);
				uiDoc.SetSortingOrder(i+1, true);
				documents.Add(uiDoc);
				i++;
			}
			foreach (GDocument doc in storyDocs) {
				UIDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Story, i, doc.options.Count);
				uiDoc.SetSortingOrder(i+1, true);
				documents.Add(uiDoc);
				i++;
			}
			foreach (CGDocument doc in consequentialDocs) {
				UIDocument uiDoc = InstantiateUIDocument(doc, UIDocument.UIType.Consequential, i, doc.options.Count);
				uiDoc.SetSortingOrder(i+1, true);
				documents.Add(uiDoc);
				i++;
			}
		}

		UIDocument InstantiateUIDocument(GDocument doc, UIDocument.UIType uiType, int index, int questionCount) {
			UIDocument uiDoc = Instantiate(GetDocumentPrefab(doc.documentType, uiType));
			uiDoc.Initialize(doc, questionCount);
			uiDoc.name = string.Format("[{0}_{1}]{2}", doc.documentType.ToString(), doc.documentID, doc.subject);
            // Documents are laid in a row along x, 2.5 units apart, from docDeskPos.
            uiDoc.transform.position = new Vector3(docDeskPos.position.x + index*2.5f, docDeskPos.position.y, docDeskPos.position.z);
			uiDoc.transform.rotation = docDeskPos.rotation;
			uiDoc.SetMode(UIDocument.Mode.Desk);
			uiDoc.GetComponent<Canvas>().worldCamera = Camera.main;
            uiDoc.GetComponent<DraggableUI>().worldCamera = Camera.main;
            Instantiate(documentNotifPrefab).Initialize(uiDoc);
			return uiDoc;
		}

		/// <summary>
		/// The CT document type selects the CT prefab variant, and any other type selects the FTW
		/// variant. An unknown UI type falls back to the normal prefabs.
		/// </summary>
		UIDocument GetDocumentPrefab(DocumentType documentType, UIDocument.UIType uiType) {
			switch (uiType) {
				case UIDocument.UIType.Normal:
					return (documentType != DocumentType.CT) ? (UIDocument)normalFTWPrefab : normalCTPrefab;
				case UIDocument.UIType.Story:
					return (documentType != DocumentType.CT) ? (UIDocument)storyFTWPrefab : storyCTPrefab;
				case UIDocument.UIType.Consequential:
					return (documentType != DocumentType.CT) ? (UIDocument)consequentialFTWPrefab : consequentialCTPrefab;
				default:
					return (documentType != DocumentType.CT) ? (UIDocument)normalFTWPrefab : normalCTPrefab;
			}
		}

		public int GetLevelIntID() {
			return StageInfo.Instance.GetIntID(stageID);
		}
		
		public int GetLevelIndex() {
			return StageInfo.Instance.GetIndex(stageID);
		}

		public void SelectDocument(UIDocument docCanvas) {
			// Refuses a second selection while a document is open or the previous move tween is
			// still running.
			if (m_activeDoc >= 0 || m_docPosTweener.IsActive()) { // currently select a document
				return;
			}

			docCanvas.SetMode(UIDocument.Mode.None);

			// Old tweens are killed first so two tweens never drive the same transform at once.
			m_docPosTweener?.Kill();
			m_docRotTweener?.Kill();
			// The document is marked active only in SelectionComplete, once the move finishes. The
			// dim overlay's back action then returns it to the desk.
			m_docPosTweener = docCanvas.transform.DOMove(docUIPos.position, M_DOCTRANSITIONDURATION).SetEase(Ease.OutBack).OnComplete(() => {
				SelectionComplete(docCanvas);
			});
			m_docRotTweener = docCanvas.transform.DORotateQuaternion(docUIPos.rotation, M_DOCTRANSITIONDURATION);
		}
		
		void SelectionComplete(UIDocument docCanvas) {
			dimUI.onBack.AddListener(UnselectDocument);
			dimUI.gameObject.SetActive(true);
			docCanvas.SetMode(UIDocument.Mode.UI);

			// The index is looked up by reference, so it is -1 if the canvas is not in documents.
			m_activeDoc = documents.FindIndex(x => x == docCanvas);

			if (CanvasTutorial.HasTutorial(CanvasTutorial.Type.Document)) {
				StartCoroutine(IE_DocumentTutorial());
			}
		}
		
		public void UnselectDocument() {
			// Blocked while nothing is open, while a move is running, or while a tutorial is open.
			if (m_activeDoc < 0 || m_docPosTweener.IsActive() || CanvasTutorial.IsOpened)
				return;
			
			dimUI.onBack.RemoveAllListeners();
			dimUI.gameObject.SetActive(false);
			
			var uiDoc = documents[m_activeDoc];
			uiDoc.SetMode(UIDocument.Mode.None);
            // The document returns to its stored desk position and rotation. Desk mode is restored
            // only when that tween completes.
            uiDoc.ResetSortingOrder();

			m_docPosTweener?.Kill();
			m_docRotTweener?.Kill();
			m_docPosTweener = uiDoc.transform.DOMove(uiDoc.LastDeskPos, M_DOCTRANSITIONDURATION).SetEase(Ease.OutBack).OnComplete(() => {
				uiDoc.SetMode(UIDocument.Mode.Desk);
			});
			m_docRotTweener = uiDoc.transform.DORotateQuaternion(uiDoc.LastDeskRot, M_DOCTRANSITIONDURATION);
			
			// Cleared right away. The running tween then blocks a new selection until the document
			// has landed.
			m_activeDoc = -1;
		}

		public void PlayGame() {
			state = State.Playing;
			m_timeManager.enabled = true;
		}
		
        public void EndGame() {
			state = State.GameOver;

            // Complete(false) jumps tweens to their end without their callbacks, so
            // SelectionComplete does not run after the game has ended.
            if (m_docPosTweener != null && m_docPosTweener.IsActive())
                m_docPosTweener.Complete(false);
            if (m_docRotTweener != null && m_docRotTweener.IsActive())
                m_docRotTweener.Complete(false);

            // An open document is put back at its desk pose at once instead of being tweened.
            if (m_activeDoc >= 0) {
                UIDocument doc = documents[m_activeDoc];
                doc.SetMode(UIDocument.Mode.Desk);
                doc.transform.position = doc.LastDeskPos;
                doc.transform.rotation = doc.LastDeskRot;
            }

            // Force to unselect document
            m_activeDoc = -1;
			dimUI.gameObject.SetActive(false);
            // Clears the watch's timeout display set in Update.
            m_playerCanvas.smartWatchUI.IsTimeOut = false;

			UpdateLeaderboard();
            
            CanvasLvComplete lvCompletePanel = FindObjectOfType<CanvasLvComplete>();
            lvCompletePanel.scoreUI.Initialize(this, m_timeManager);
            lvCompletePanel.reviewUI.Initialize(documents);

            lvCompletePanel.SetMode(CanvasLvComplete.Mode.Score);
            
            lvCompletePanel.gameObject.SetActive(true);

            scoreboardMenuOpen?.Play();

            // Stopped after the score UI has read the clock, so the score is based on the time at
            // which the day ended.
            m_timeManager.enabled = false;

            if (CanvasTutorial.HasTutorial(CanvasTutorial.Type.LvComplete)) {
                CanvasTutorial canvasTutorial = Instantiate(tutorialPrefab);
                canvasTutorial.AutoDestroy = true;
                canvasTutorial.Play(CanvasTutorial.Type.LvComplete);
            }
        }

        /// <summary>
        /// Adds up the totals of every document's report: question, correct, wrong and missed
        /// counts.
        /// </summary>
        public UIDocument.ReportInfo GenerateReportSummary() {
            UIDocument.ReportInfo reportInfo = new UIDocument.ReportInfo();
            foreach (UIDocument uiDoc in documents) {
                var rInfo = uiDoc.GenerateReport();
                
                reportInfo.totalQuestion += rInfo.totalQuestion;
                reportInfo.correct += rInfo.correct;
                reportInfo.wrong += rInfo.wrong;
                reportInfo.missed += rInfo.missed;
            }
            return reportInfo;
        }

        public void ShowTodaysBriefing() {
            ShowBriefing(stageID);
        }

        public void ShowBriefing(string briefingID) {
            // An open document is sorted just below this canvas so the briefing appears above it.
            // With no document open, the dim overlay is shown instead.
            if (m_activeDoc >= 0)
                documents[m_activeDoc].SetSortingOrder(this.Canvas.sortingOrder-1, false);
            else {
                dimUI.gameObject.SetActive(true);
            }

			dimUI.onBack.RemoveAllListeners();
			dimUI.onBack.AddListener(CloseBriefing);

			// A listener is added on each show. CloseBriefing removes all of them.
			briefingUI.closeButton.onClick.AddListener(CloseBriefing);
			briefingUI.Show(briefingID);
		}
		
		public void CloseBriefing() {
			// Gives the back action to UnselectDocument again if a document is open. Otherwise it
			// hides the dim overlay.
			dimUI.onBack.RemoveAllListeners();
			if (m_activeDoc >= 0) {
				dimUI.onBack.AddListener(UnselectDocument);
                documents[m_activeDoc].ResetSortingOrder();
			}
			else {
				dimUI.gameObject.SetActive(false);
			}
			
			briefingUI.closeButton.onClick.RemoveAllListeners();
			briefingUI.Close();
		}

        void Update() {
            if (state == State.Playing) {
                // Reaching EndingTime switches the state away from Playing at once, so the popup
                // is raised only once. EndGame runs only after the player confirms it.
                if (m_timeManager.Time >= EndingTime) {
                    state = State.GameOver;
                    m_playerCanvas.smartWatchUI.IsTimeOut = false;
                    timeoutSound?.Play();
                    m_playerCanvas.popupWindow.Show(PopupMessageAssets.Instance.timeoutOffice, WindowPopup.ButtonType.OK, OnTimeoutEndGame);
                }
				else if (pauseAction.IsButtonDown()) {
					if (UIPause.CanPause()) {
						UIPause uiPause = PersistentObject<CanvasPlayer>.GetActiveObject().pauseUI;
						uiPause.Open();
					}
				}

                // Also checked on the same frame the day ends, because this check sits outside the
                // else chain.
                if (m_timeManager.Time >= m_timeout) {
                    m_playerCanvas.smartWatchUI.IsTimeOut = true;
                    m_timeout = m_timeout.AddDays(99);
				}
            }

			// Runs in every state, so the guide hides as soon as no document is open.
			ButtonGuideUpdate();
        }
		
        public void DisplayForcedEndGamePopup() {
            exitOfficeConfirmSound?.Play();
            m_playerCanvas.popupWindow.Show(PopupMessageAssets.Instance.finishOffice, WindowPopup.ButtonType.YesNo, EndGamePopupCallback);
        }
        
        public void DisplayEndGamePopup() {
            exitOfficeConfirmSound?.Play();
            m_playerCanvas.popupWindow.Show(PopupMessageAssets.Instance.doneOffice, WindowPopup.ButtonType.YesNo, EndGamePopupCallback);
        }
        
		/// <summary>
		/// Only Yes ends the day. Any other result leaves the game running.
		/// </summary>
		private void EndGamePopupCallback(WindowPopup.DialogResult dialogResult) {
			switch (dialogResult) {
                case WindowPopup.DialogResult.Yes:
                    EndGame();
                    break;
                default:
                    return;
			}
		}

        /// <summary>
        /// The timeout popup offers only OK, so any result ends the game.
        /// </summary>
        private void OnTimeoutEndGame(WindowPopup.DialogResult dialogResult) {
            EndGame();
        }

        public bool IsNextPromotion() {
            return OfficeSettings.Instance.WillBePromoted(stageID);
        }

        public bool IsNextUpgradeOffice() {
            return OfficeSettings.Instance.WillUpgradeOffice(stageID);
        }

        public bool IsNextDemotion() {
            return OfficeSettings.Instance.WillBeDemoted(stageID);
        }

        public bool IsNextDowngradeOffice() {
            return OfficeSettings.Instance.WillDowngradeOffice(stageID);
        }

        public string GetUpgradePosition() {
            string stageName = OfficeSettings.Instance.GetNextJobTitle(stageID);
            // Falls back to generic text when no job title is configured.
            return !string.IsNullOrEmpty(stageName) ? stageName : "a higher position";
        }

        public string GetDowngradePosition() {
            string stageName = OfficeSettings.Instance.GetPreviousJobTitle(stageID);
            return !string.IsNullOrEmpty(stageName) ? stageName : "a lower position";
        }

		void MoodCheckUpdate(TimeManager timeManager) {
            bool doCheck = false;
            // A passed check time is honoured only if the clock passed it within two ticks.
            // Example: with 5 minutes per tick the interval is 10. A check at 10:00 fires at 10:05
            // but is dropped without firing at 10:15.
            int interval = OfficeSettings.Instance.minutePerTick * 2;
            var waitingList = new List<DateTime>();
			for (int i = 0; i < m_moodCheckingTime.Count; i++) {
				if (m_timeManager.Time >= m_moodCheckingTime[i]) {
                    TimeSpan diff = m_timeManager.Time.Subtract(m_moodCheckingTime[i]);
                    if (diff.TotalMinutes < interval)
                        doCheck = true;
                }
				else {
                    waitingList.Add(m_moodCheckingTime[i]);
                }
			}
            // Only check times not yet reached are kept, so each time is handled at most once.
            m_moodCheckingTime = waitingList;

            if (!doCheck)
                return;

            var pm = PersistentObject<PlayerManager>.GetActiveObject();
			if (GameplaySettings.Instance.mood.WillProcrastinate(pm.mood)) {
				var pData = procrastinationAssets.GetRandomData();
                int h, m;
                TimeManager.ParseTime(pData.duration, out h, out m);
                // Example: a duration of 1 hour 30 minutes at 11:00 gives procrastinateTo 12:30.
                // The start and end texts and bar values feed the sleep dim animation.
                DateTime procrastinateTo = m_timeManager.Time.Add(new TimeSpan(h, m, 0));
                string startTimeText = m_timeManager.time;
                string endTimeText = TimeManager.GetTimeString(procrastinateTo);
                float startTimeBar = m_playerCanvas.smartWatchUI.timebar.progressbar.fillAmount;
                // The end bar value is the fraction of the day left after the jump, matching the
                // bar's start value.
                float endTimeBar = CalculateEndTimeProgress(procrastinateTo, StartingTime, EndingTime);

                // The clock stops and the watch hides while the animation plays, and an open
                // document is pushed below this canvas.
                m_timeManager.enabled = false;
                m_playerCanvas.smartWatchUI.gameObject.SetActive(false);
                if (m_activeDoc >= 0)
        			documents[m_activeDoc].SetSortingOrder(this.Canvas.sortingOrder-1, false);

                // Keeps the open document below this canvas every frame until
                // ShowProcrastinationUI stops it.
                var checkCoroutine = StartCoroutine(IE_ProcrastinationCheck());

                sleepDim.Show(pm.stamina, pm.stamina, pm.mood, pm.mood, startTimeText, endTimeText, startTimeBar, endTimeBar, () => {
                    ShowProcrastinationUI(pData, checkCoroutine);
                });
			}
        }

        void ShowProcrastinationUI(ProcrastinationAssets.Data procrastinationData, Coroutine checkCoroutine) {
            int h, m;
            TimeManager.ParseTime(procrastinationData.duration, out h, out m);
            // The duration is parsed again and added to the current clock time. The clock stopped
            // before the animation started.
            DateTime procrastinateTo = m_timeManager.Time.Add(new TimeSpan(h, m, 0));
            m_timeManager.SetTime(procrastinateTo);
            m_playerCanvas.smartWatchUI.timebar.Repaint(m_timeManager);

            m_playerCanvas.smartWatchUI.gameObject.SetActive(true);
			procrastinationUI.Show(procrastinationData, EndProcrastination);
            // The sorting guard ends here. EndProcrastination restores the clock and the
            // document's sorting once the procrastination UI finishes.
            this.StopCoroutine(checkCoroutine);
        }

		void EndProcrastination() {
            m_timeManager.enabled = true;
            if (m_activeDoc >= 0)
                documents[m_activeDoc].ResetSortingOrder();
		}

        /// <summary>
        /// Returns the share of the min-to-max span left at targetTime, clamped to 0–1. Example:
        /// 09:00 to 17:00 with target 11:00 gives 1 − 120/480 = 0.75.
        /// </summary>
        float CalculateEndTimeProgress(DateTime targetTime, DateTime minTime, DateTime maxTime) {
            float max = (float) maxTime.Subtract(minTime).TotalMinutes;
            float diff = (float) targetTime.Subtract(minTime).TotalMinutes;
            try {
                return Mathf.Clamp01(1f - diff/max);
            } catch {
            }
            return 0f;
        }

        /// <summary>
        /// Polls every frame while this object is active, so the document cannot rise above this
        /// canvas during the procrastination sequence.
        /// </summary>
        IEnumerator IE_ProcrastinationCheck() {
            yield return null;

            while (this.gameObject.activeInHierarchy) {
                yield return null;
                try {
                    // Any exception from the lookup is swallowed so that polling continues.
                    if (m_activeDoc >= 0 && documents[m_activeDoc].Canvas.sortingOrder >= Canvas.sortingOrder)
                        documents[m_activeDoc].SetSortingOrder(this.Canvas.sortingOrder-1, false);
                } catch {
                }
            }
        }

		void UpdateLeaderboard() {
            var uploader = FindObjectOfType<RuntimeLeaderboardAPI>();
            // Posting happens only if a RuntimeLeaderboardAPI exists in the scene.
            uploader?.PostLeaderboard(documents);
        }
	
		void ButtonGuideUpdate() {
			// The guide is shown only while the virtual mouse is used and a document is open. The
			// active state changes only when it differs.
			bool active = GrammarianInputManager.UsingVirtualMouse && m_activeDoc >= 0;
			if (active != buttonGuide.gameObject.activeInHierarchy) {
				buttonGuide.gameObject.SetActive(active);
			}
		}
	}
}
