/*
 * Runs the apartment scene. Awake clamps the apartment index, sets the shared clock to the night
 * start and cap, and prepares the transport picker. The Start coroutine then sets up the player
 * HUD and runs these steps in order: a begin-apartment dialog, the apartment tutorial, the
 * new-inventory unlock panel and the reminder popups. Each step waits until its UI object
 * deactivates. If the begin dialog is the intro board, the rest is skipped and the player is put
 * to sleep and sent to the office. Otherwise sleeping goes from a yes/no popup through DoSleep to
 * AfterSleepCallback, which switches to Morning and chains an optional dialog, queued news and
 * then the transport picker that GoToWork acts on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Grammarian.InputSystem;
using Grammarian.Gameplay;
using Grammarian.Document;

namespace Grammarian.UI
{
    public class CanvasApartment : MonoBehaviour
    {
        /// <summary>
        /// Night holds from Start until the sleep summary ends. AfterSleepCallback sets Morning,
        /// and ShowTransportUI checks for Morning before it plays the transport tutorial.
        /// </summary>
        public enum State
        {
            Night,
            Morning
        }

        [Serializable]
        public struct TransportOption
        {
            public string name;
            public bool enabled;
        }

        public State state;
        public UITransport transportUI;
        public UIShop shopUI;
        public UIDialog dialogUI;

        public TransportFader transportFader;
        public SleepDim sleepDim;

        public CanvasTutorial tutorialPrefab;

        public UINews newsUI;
        public UIUnlockInventory unlockInvUI;

        // When entering apartment.
        public string startingNightTime;
        // Max time allowed for this night.
        public string maxNightTime;
        // Time after sleep.
        public string morningTime;

        /// <summary>
        /// Index into ApartmentSettings data; Awake clamps it into the list's range.
        /// </summary>
        public int apartmentID;

        [Header("Sounds")]
        public AudioReferer sleepConfirmSound;
        public AudioReferer insufficientSound;

        [Header("Control Mapping")]
        public RewiredPlayerAction pauseAction;

        /// <summary>
        /// Cached in Awake; DoSleep reads its stamina and mood before and after furniture effects
        /// to feed the sleep summary.
        /// </summary>
        private PlayerManager m_playerManager;

        /// <summary>
        /// Parsed from maxNightTime in InitializeTime; OnTimeTicking disables the clock once the
        /// time reaches this value.
        /// </summary>
        private DateTime m_maxTime;

        /// <summary>
        /// Pairs each settings entry's display name with its position, because output.Count before
        /// each Add equals that entry's index; three entries yield values 0, 1 and 2.
        /// </summary>
        private static Sirenix.OdinInspector.ValueDropdownList<int> DropdownVal
        {
            get
            {
                Sirenix.OdinInspector.ValueDropdownList<int> output = new Sirenix.OdinInspector.ValueDropdownList<int>();

                foreach (var d in ApartmentSettings.Instance.data)
                {
                    output.Add(d.displayName, output.Count);
                }

                return output;
            }
        }

        /// <summary>
        /// Order matters: the clamp comes before anything that indexes the settings, and the clock
        /// is configured before OnEnable subscribes to its ticks.
        /// </summary>
        private void Awake()
        {
            // Keeps the ID from going negative or past the last entry of the settings list.
            apartmentID = Mathf.Clamp(apartmentID, 0, ApartmentSettings.Instance.data.Count - 1);
            
            m_playerManager = PersistentObject<PlayerManager>.GetActiveObject();

            InitializeTime();

            transportUI.Initialize();
        }

        /// <summary>
        /// The HUD buttons are set only after one end-of-frame wait. Each later step yields until
        /// its UI closes, so the steps never overlap.
        /// </summary>
        private IEnumerator Start()
        {
            state = State.Night;

            CanvasPlayer player = CanvasPlayer.GetActiveObject();

            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();
            yield return fWaiter;

            if (player != null)
            {
                player.bagButton.gameObject.SetActive(true);
                player.musicButton.gameObject.SetActive(true);
                player.shopButton.gameObject.SetActive(true);
                player.sleepButton.gameObject.SetActive(true);
                player.exitButton.gameObject.SetActive(false);
                player.doneButton.gameObject.SetActive(false);
                player.pauseButton.gameObject.SetActive(true);
                player.cardTransform.gameObject.SetActive(true);

                player.smartWatchUI.gameObject.SetActive(true);

                // RemoveListeners clears every sleep-button listener, including this one. After
                // DoSleep or OnDisable, the button no longer calls GoToSleep.
                player.sleepButton.onClick.AddListener(() =>
                {
                    GoToSleep();
                });

                player.sleepButton.gameObject.SetActive(true);

                // The transport picker stays hidden through the night; ShowTransportUI turns it
                // back on in the morning.
                transportUI.gameObject.SetActive(false);
            }

            UIDialog.TriggerType triggerType = UIDialog.TriggerType.BeginApartment;

            if (dialogUI.HasDialog(SavegameManager.Instance.data.currentStage, triggerType, true))
            {
                string boardName = dialogUI.GetBoardName(SavegameManager.Instance.data.currentStage, triggerType);

                if (string.IsNullOrEmpty(boardName) == false)
                {
                    // The intro board is started without a yield and Start ends here, so the
                    // tutorial, unlock panel and reminders are skipped. IE_IntroDialog then goes
                    // straight to sleep and the office.
                    if(boardName == dialogUI.dialogAssets.introBoard)
                    {
                        StartCoroutine(IE_IntroDialog());
                        yield break;
                    }
                    
                    yield return StartCoroutine(IE_StartDialog(boardName));
                }
            }

            if(CanvasTutorial.HasTutorial(CanvasTutorial.Type.Apartment))
            {
                yield return StartCoroutine(IE_ApartmentTutorial());
            }

            // The unlock panel is prepared for the current stage; if it has a new item, the
            // coroutine polls each frame until the panel deactivates.
            unlockInvUI.Initialize(SavegameManager.Instance.data.currentStage);
            if (unlockInvUI.HasNewItem)
            {
                unlockInvUI.Show();
                yield return fWaiter;

                while (unlockInvUI.gameObject.activeInHierarchy)
                    yield return fWaiter;
            }

            // Reminders come last, after every blocking panel above has closed.
            yield return StartCoroutine(IE_Reminder());
        }

        /// <summary>
        /// Plays the intro board and waits until both the screen fader and the dialog are inactive.
        /// It then runs DoSleep with FirstDayAtWork, so the sleep summary leads to the office
        /// instead of the morning flow.
        /// </summary>
        private IEnumerator IE_IntroDialog()
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();

            dialogUI.Play(dialogUI.dialogAssets.introBoard);

            yield return fWaiter;
            while (CanvasFader.Instance.gameObject.activeInHierarchy ||
                    dialogUI.gameObject.activeInHierarchy)
            {
                yield return fWaiter;
            }

            DoSleep(FirstDayAtWork);
        }

        /// <summary>
        /// Fades the screen, and inside the fade callback loads the office scene for the current
        /// stage. It sets the clock to 9:00 and the transport arrival to the same parsed time, so
        /// the workday starts at 09:00.
        /// </summary>
        private void FirstDayAtWork()
        {
            CanvasFader.FaderEvent onFaded = new CanvasFader.FaderEvent();
            onFaded.AddListener(() =>
            {
                SceneManager.LoadScene(OfficeSettings.Instance.GetSceneName(SavegameManager.Instance.data.currentStage));
                PersistentObject<TimeManager>.GetActiveObject().SetTime(9, 0);

                CanvasGameplay.TransportArrival = TimeManager.ParseTime("09:00");
            });
            
            CanvasFader.Instance.Show(onFaded);
        }

        /// <summary>
        /// Unlike IE_IntroDialog, this checks the fader and dialog right after Play, then waits one
        /// extra frame after both close.
        /// </summary>
        private IEnumerator IE_StartDialog(string boardName)
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();

            dialogUI.Play(boardName);

            while (CanvasFader.Instance.gameObject.activeInHierarchy ||
                    dialogUI.gameObject.activeInHierarchy)
            {
                yield return fWaiter;
            }

            yield return fWaiter;
        }

        /// <summary>
        /// The tutorial instance destroys itself when done. Frames are waited before Play and
        /// before polling IsOpened, and once more after it closes.
        /// </summary>
        private IEnumerator IE_ApartmentTutorial()
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();

            CanvasTutorial tutorial = Instantiate(tutorialPrefab);

            tutorial.AutoDestroy = true;

            yield return fWaiter;

            tutorial.Play(CanvasTutorial.Type.Apartment);

            yield return fWaiter;

            while (CanvasTutorial.IsOpened)
            {
                yield return fWaiter;
            }

            yield return fWaiter;
        }

        /// <summary>
        /// Applies the apartment tick settings, jumps the clock to startingNightTime and starts it.
        /// The maxNightTime cap is parsed with the same parser, so both strings must use the format
        /// TimeManager.ParseTime accepts.
        /// </summary>
        private void InitializeTime()
        {
            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();
            timeManager.SetTickSettings(ApartmentSettings.Instance.GetTimeSettings());

            timeManager.SetTime(TimeManager.ParseTime(startingNightTime));
            timeManager.enabled = true;

            m_maxTime = TimeManager.ParseTime(maxNightTime);
        }

        /// <summary>
        /// Subscribes on each enable; the matching removal runs in both OnDisable and OnDestroy.
        /// Removing a handler that is not subscribed does nothing, so the repeat is harmless.
        /// </summary>
        private void OnEnable()
        {
            AddListeners();
        }

        private void OnDisable()
        {
            RemoveListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        /// <summary>
        /// Either persistent object may be missing, so each subscription is skipped when its object
        /// is null.
        /// </summary>
        private void AddListeners()
        {
            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();

            if (timeManager != null)
                timeManager.OnTicking += OnTimeTicking;

            CanvasPlayer canvasPlayer = CanvasPlayer.GetActiveObject();

            if(canvasPlayer != null)
            {
                canvasPlayer.shopButton.onClick.AddListener(OpenShop);
            }
        }

        private void RemoveListeners()
        {
            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();

            if (timeManager != null)
                timeManager.OnTicking -= OnTimeTicking;

            CanvasPlayer canvasPlayer = CanvasPlayer.GetActiveObject();

            if (canvasPlayer != null)
            {
                canvasPlayer.shopButton.onClick.RemoveListener(OpenShop);
                // Drops all sleep-button listeners, not only the one added by Start.
                canvasPlayer.sleepButton.onClick.RemoveAllListeners();
            }
        }

        private void OpenShop()
        {
            shopUI.Open();
        }

        /// <summary>
        /// Plays the confirm sound if one is assigned, then asks yes/no. SleepCallback receives the
        /// answer.
        /// </summary>
        public void GoToSleep()
        {
            CanvasPlayer player = CanvasPlayer.GetActiveObject();

            sleepConfirmSound?.Play();
            player.popupWindow.Show(PopupMessageAssets.Instance.sleep, WindowPopup.ButtonType.YesNo, SleepCallback);
        }

        /// <summary>
        /// Yes starts the normal sleep with AfterSleepCallback; No shows the sleep button again.
        /// </summary>
        private void SleepCallback(WindowPopup.DialogResult result)
        {
            if (result == WindowPopup.DialogResult.Yes)
            {
                DoSleep(AfterSleepCallback);
            }
            else
            {
                CanvasPlayer player = CanvasPlayer.GetActiveObject();
                
                player.sleepButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Snapshots stamina, mood and clock time, then hides the sleep and watch UI. It detaches
        /// listeners so ticks and the shop button stop reaching this object, applies furniture
        /// effects and stops the clock. The summary compares the snapshot with the values after
        /// furniture effects; its end time is the morningTime string, not the clock.
        /// </summary>
        private void DoSleep(UnityEngine.Events.UnityAction callback)
        {
            TimeManager time = PersistentObject<TimeManager>.GetActiveObject();
            CanvasPlayer player = CanvasPlayer.GetActiveObject();

            float staminaBefore = m_playerManager.stamina;
            float moodBefore = m_playerManager.mood;
            string timeBefore = TimeManager.GetTimeString(time.Time);

            player.sleepButton.gameObject.SetActive(false);
            player.smartWatchUI.gameObject.SetActive(false);

            RemoveListeners();

            // The scene needs a FurnitureManager; furniture effects are what change stamina and
            // mood between the two snapshots.
            FurnitureManager furnitureMan = FindObjectOfType<FurnitureManager>();
            furnitureMan.ApplyFurnitureEffects();

            time.enabled = false;

            float staminaAfter = m_playerManager.stamina;
            float moodAfter = m_playerManager.mood;
            string timeAfter = morningTime;

            sleepDim.Show(staminaBefore, staminaAfter,
                            moodBefore, moodAfter,
                                timeBefore, timeAfter,
                                    0, 0,
                                        callback);
        }

        /// <summary>
        /// Runs after the sleep summary. It sets Morning before any path reaches ShowTransportUI,
        /// so the transport tutorial check can pass.
        /// </summary>
        private void AfterSleepCallback()
        {
            TimeManager time = PersistentObject<TimeManager>.GetActiveObject();
            CanvasPlayer player = CanvasPlayer.GetActiveObject();

            UIDialog.TriggerType triggerType = UIDialog.TriggerType.AfterSleep;

            state = State.Morning;

            player.sleepButton.gameObject.SetActive(false);

            time.SetTime(TimeManager.ParseTime(morningTime));

            player.smartWatchUI.gameObject.SetActive(true);

            if (dialogUI.HasDialog(SavegameManager.Instance.data.currentStage, triggerType, true))
            {
                string boardName = dialogUI.GetBoardName(SavegameManager.Instance.data.currentStage, triggerType);
                // The picker is hidden while the after-sleep dialog plays; the dialog's completion
                // callback brings up news or the picker.
                transportUI.gameObject.SetActive(false);

                if (string.IsNullOrEmpty(boardName) == false)
                {
                    if (SavegameManager.Instance.HasNews)
                        dialogUI.Play(boardName, ShowNews);
                    else
                        dialogUI.Play(boardName, ShowTransportUI);

                    return;
                }
            }

            // With no dialog, or one with an empty board name, the news or transport show at once.
            if (SavegameManager.Instance.HasNews)
                ShowNews();
            else
                ShowTransportUI();
        }

        private void ShowNews()
        {
            StartCoroutine(IE_News());
        }

        /// <summary>
        /// Shows each stored news item in turn and waits until the panel closes before the next. It
        /// then replaces the list with an empty one, so the items are not shown again, and opens
        /// the picker. Nothing is saved here.
        /// </summary>
        private IEnumerator IE_News()
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();
            for(int i = 0; i < SavegameManager.Instance.data.news.Count; i++)
            {
                newsUI.Show(SavegameManager.Instance.data.news[i]);

                yield return wff;
            
                while (newsUI.gameObject.activeInHierarchy)
                {
                    yield return wff;
                }
            }

            yield return wff;

            SavegameManager.Instance.data.news = new List<CGDocument.Consequence>();
            ShowTransportUI();
        }

        /// <summary>
        /// Enables the picker; the transport tutorial plays only in the Morning state, and only if
        /// it is still pending.
        /// </summary>
        private void ShowTransportUI()
        {
            transportUI.gameObject.SetActive(true);
            
            if(state == State.Morning && CanvasTutorial.HasTutorial(CanvasTutorial.Type.Transport))
            {
                CanvasTutorial tutorial = Instantiate(tutorialPrefab);

                tutorial.AutoDestroy = true;

                tutorial.Play(CanvasTutorial.Type.Transport);
            }
        }

        /// <summary>
        /// Money must be at least the vehicle cost; with 20 money and a cost of 20 the transport
        /// fader starts. With 19 money, the insufficient sound and popup show instead. No money is
        /// deducted here.
        /// </summary>
        public void GoToWork()
        {
            var selectedVehicle = transportUI.SelectedItem;
            
            TransportAssets.Data data = selectedVehicle.Data;

            if (SavegameManager.Instance.data.money < data.cost)
            {
                CanvasPlayer player = CanvasPlayer.GetActiveObject();
                insufficientSound?.Play();

                player.popupWindow.Show(PopupMessageAssets.Instance.insufficientMoney);
            }
            else
            {
                transportFader.Show(data);
            }
        }

        /// <summary>
        /// Stops the clock at or past the cap, so a night capped at 23:00 freezes on the first tick
        /// that reaches 23:00.
        /// </summary>
        private void OnTimeTicking(TimeManager timeManager)
        {
            if(timeManager.Time >= m_maxTime)
            {
                timeManager.enabled = false;
            }
        }

        /// <summary>
        /// Checks four one-shot reminders in sequence. Each sets its flag only after its popup
        /// closes, so a reminder never shows twice. The savegame is written once at the end if any
        /// reminder fired.
        /// </summary>
        IEnumerator IE_Reminder()
        {
            bool somethingTriggered = false;

            #region Triggers #3
            if (SavegameManager.Instance.data.reminderTriggers.upgradeApartment == false)
            {
                // The upgrade reminder needs two things: the apartment has not been upgraded, and
                // money is at least the threshold.
                if (SavegameManager.Instance.data.reminderTriggers.hasUpgradedApartment == false
                        && SavegameManager.Instance.data.money >= ReminderAssets.Instance.minMoneyToUpgradeApartment)
                {
                    yield return StartCoroutine(IE_ShowReminderPopup(ReminderAssets.Instance.whenApartmentUpgradeReady));

                    SavegameManager.Instance.data.reminderTriggers.upgradeApartment = true;
                    somethingTriggered = true;
                }
            }
            #endregion

            #region Triggers #4
            if (SavegameManager.Instance.data.reminderTriggers.buyFurniture == false)
            {
                if (SavegameManager.Instance.data.reminderTriggers.hasBoughtFurniture == false)
                {
                    if (SavegameManager.Instance.data.money >= ReminderAssets.Instance.minMoneyToBuyFurniture)
                    {
                        yield return StartCoroutine(IE_ShowReminderPopup(ReminderAssets.Instance.whenBuyFurnitureReady));

                        SavegameManager.Instance.data.reminderTriggers.buyFurniture = true;
                        somethingTriggered = true;
                    }
                }
            }
            #endregion

            #region Triggers #5
            if (SavegameManager.Instance.data.reminderTriggers.aboutStamina == false)
            {
                PlayerManager playerManager = PersistentObject<PlayerManager>.GetActiveObject();

                // Uses <=, so stamina equal to the threshold also triggers the reminder.
                if(playerManager.stamina <= ReminderAssets.Instance.playerStaminaInApartment)
                {
                    yield return StartCoroutine(IE_ShowReminderPopup(ReminderAssets.Instance.aboutStaminaReplenish));

                    SavegameManager.Instance.data.reminderTriggers.aboutStamina = true;
                    somethingTriggered = true;
                }
            }
            #endregion

            #region Triggers #6
            if (SavegameManager.Instance.data.reminderTriggers.aboutMood == false)
            {
                PlayerManager playerManager = PersistentObject<PlayerManager>.GetActiveObject();

                if (playerManager.mood <= ReminderAssets.Instance.playerMoodInApartment)
                {
                    yield return StartCoroutine(IE_ShowReminderPopup(ReminderAssets.Instance.aboutMoodRecover));

                    SavegameManager.Instance.data.reminderTriggers.aboutMood = true;
                    somethingTriggered = true;
                }
            }
            #endregion

            if (somethingTriggered)
            {
                SavegameManager.Instance.Save();
            }

            yield return null;
        }

        /// <summary>
        /// Shows the message in the player's reminder window and polls each frame until that window
        /// deactivates.
        /// </summary>
        IEnumerator IE_ShowReminderPopup(ReminderAssets.ReminderMessage message)
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();
            UIReminderWindow reminderUI = PersistentObject<CanvasPlayer>.GetActiveObject().reminderWindow;

            reminderUI.Show(message);

            yield return wff;

            while (reminderUI.gameObject.activeInHierarchy)
            {
                yield return wff;
            }
        }

        /// <summary>
        /// Polls the mapped pause action every frame and opens the pause UI only when UIPause
        /// allows it.
        /// </summary>
        private void Update()
        {
            if (pauseAction.IsButtonDown())
            {
                if (UIPause.CanPause())
                {
                    PersistentObject<CanvasPlayer>.GetActiveObject().pauseUI.Open();
                }
            }
        }
    }
}
