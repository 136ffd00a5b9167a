/*
 * Loads a dialog project from Resources and builds a table from every board whose root element is
 * titled "[initialize]". Each row holds the board's name, a stage ID, a trigger and an optional
 * background sprite. HasDialog and GetBoardName answer questions from that table, and Play starts
 * a board by title. Play creates a ProjectRunner, moves it to the element after the board's root,
 * and hands it onElementTriggered, which calls RefreshUI for each element it reports. RefreshUI
 * slides portraits in a DOTween sequence, then shows names and types out the element's lines.
 * Next, called by the button or the input action in Update, works through the shared tweens,
 * m_messages and m_element until the dialog closes, marks the board as triggered in the save data
 * and invokes the caller's close callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AW;
using DG.Tweening;
using TMPro;
using Grammarian.InputSystem;
using Grammarian.UI;
using System.Text.RegularExpressions;

namespace Grammarian.UI
{
    public class UIDialog : MonoBehaviour
    {
        #region STRUCTS

        /// <summary>
        /// One row per board with an "[initialize]" root. boardName is the key used by Play, Close
        /// and the save data. stageID and trigger are the pair that HasDialog and GetBoardName
        /// search for. A null background makes the board open without a fade and close by sliding
        /// the portraits away.
        /// </summary>
        public struct InitializationData
        {
            public string boardName;
            public string stageID;
            public TriggerType trigger;
            public Sprite background;
        }

        #endregion

        #region ENUMS

        /// <summary>
        /// GetTriggerType fills these values through M_TRIGGERS. Null means no root component
        /// matched.
        /// </summary>
        public enum TriggerType
        {
            Null = 0,
            BeginOffice = 1,
            AfterOffice = 2,
            BeginApartment = 3,
            AfterSleep = 4,
            BeginBattle = 5,
            AfterBattle = 6,
        }

        /// <summary>
        /// For a portrait on screen, the state comes from its visibility and color. For a target,
        /// it comes from the name string. The pair decides which transition TweenPortrait builds.
        /// </summary>
        private enum PortraitState : int
        {
            Disabled = 0,
            Inactive = 1,
            Active = 2
        }

        #endregion

        #region FIELDS

        [Header("Assets")]
        public DialogAssets dialogAssets = default;

        [Header("Components")]
        public Image backgroundOverride = default;
        public RectTransform leftNameObject = default;
        public RectTransform rightNameObject = default;
        public Image leftPortrait = default;
        public Image rightPortrait = default;
        public TMP_Text dialogText = default;
        public Button nextButton = default;
        public List<Button> optionButtons = default;

        [Header("Parameters")]
        [SerializeField] private RewiredPlayerAction m_nextAction = default;
        [SerializeField] private AudioReferer m_nextAudio = default;
        public float portraitTransitionDuration = default;
        public float textSpeed = default;
        public Color activeColor = default;
        public Color inactiveColor = default;
        public Ease portraitEase = default;
        /// <summary>
        /// RunDialog passes this to Runner.Play. RunDialog removes RefreshUI before adding it, so
        /// replaying a dialog never stacks duplicate handlers.
        /// </summary>
        public UnityEngine.Events.UnityAction<Element> onElementTriggered = default;

        /// <summary>
        /// Element content is split into pages at these breaks. Empty entries are dropped, so blank
        /// lines never become empty pages.
        /// </summary>
        private static string[] M_SEPARATORS = new string[] { $"\n", Environment.NewLine };
        /// <summary>
        /// Keys are exact, case-sensitive component names with brackets. GetTriggerType returns the
        /// entry for the first root component that matches.
        /// </summary>
        private static readonly Dictionary<string, TriggerType> M_TRIGGERS = new Dictionary<string, TriggerType>
        {
            { $"[begin_office]", TriggerType.BeginOffice },
            { $"[after_office]", TriggerType.AfterOffice },
            { $"[begin_apartment]", TriggerType.BeginApartment },
            { $"[after_sleep]", TriggerType.AfterSleep },
            { $"[begin_battle]", TriggerType.BeginBattle },
            { $"[after_battle]", TriggerType.AfterBattle },
        };
        /// <summary>
        /// Anchored X distances, negated for the left portrait. For example, the left portrait sits
        /// at -640 when speaking, -660 when not, and -1500 when hidden, so the speaker stands 20
        /// units nearer the center.
        /// </summary>
        private const float M_OFF_POS = 1500f;
        private const float M_ACTIVE_POS = 640f;
        private const float M_INACTIVE_POS = 660f;

        /// <summary>
        /// Play overwrites startingBoardIdx on this asset, and Close and UpdateSaveGame read it
        /// back to know which board is open.
        /// </summary>
        private Project m_project = default;
        private Element m_element = default;
        private Tween m_textTween = default;
        /// <summary>
        /// Set by RefreshPortraits and NoBackgroundClose. Next completes it before anything else,
        /// and RefreshUI holds back names and text until it ends.
        /// </summary>
        private Sequence m_portraitSequence = default;
        private TMP_Text m_lNameTxt = default;
        private TMP_Text m_rNameTxt = default;
        /// <summary>
        /// The lines of the current element not yet shown. RefreshText removes them from the front,
        /// and Next checks Count to decide whether another page follows.
        /// </summary>
        private List<string> m_messages = default;
        /// <summary>
        /// Also serves as the initialized flag: while it is null, Initialize has not run, so every
        /// public entry point calls it lazily.
        /// </summary>
        private List<InitializationData> m_initializationData = default;
        private UnityEngine.Events.UnityAction m_closeEvent = default;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// A new runner is created on each Play call.
        /// </summary>
        public ProjectRunner Runner { get; private set; }

        #endregion

        #region METHODS

        /// <summary>
        /// Initialize may already have run if Play, HasDialog or GetBoardName was called while the
        /// object was inactive. The check keeps the Next listener from being added twice.
        /// </summary>
        private void Awake()
        {
            if (m_initializationData == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Order matters here: m_project must be loaded before GetInitializationData reads its
        /// boards through dialogAssets.
        /// </summary>
        private void Initialize()
        {
            // Get Reference to Project
            m_project = Resources.Load<Project>($"Arcweave/Project");
            // Preload Names
            m_lNameTxt = leftNameObject.GetComponentInChildren<TMP_Text>(true);
            m_rNameTxt = rightNameObject.GetComponentInChildren<TMP_Text>(true);
            // Initialization Data
            m_initializationData = GetInitializationData();
            // Button Listeners
            nextButton.onClick.AddListener(Next);
        }

        /// <summary>
        /// Nothing opens when the title matches no board's realName or that board has no
        /// "[initialize]" row. The close callback is stored before that check.
        /// </summary>
        public void Play(string boardTitle, UnityEngine.Events.UnityAction onClosed = null)
        {
            m_closeEvent = onClosed;
            if (m_initializationData == null)
            {
                Initialize();
            }
            // Create Runner
            Runner = new ProjectRunner(m_project, this);
            // Set Initial Board
            int boardIdx = GetBoardIndex(boardTitle, m_project);
            int initIdx = m_initializationData.FindIndex(x => x.boardName == boardTitle);
            if (boardIdx < 0 || initIdx < 0)
            {
                return;
            }
            // Stored on the project so Close and UpdateSaveGame later resolve the same board.
            m_project.startingBoardIdx = boardIdx;
            if (m_initializationData[initIdx].background != null)
            {
                OverrideBackgroundOpen(boardIdx);
            }
            else
            {
                NoBackgroundOpen(boardIdx);
            }
        }

        /// <summary>
        /// withFades is true when the fader object is already active. In that case the background
        /// shows and the dialog starts at once. Otherwise this method runs its own fader Show: the
        /// background appears in the fadeIn listener and RunDialog runs in the fadeOut listener.
        /// </summary>
        private void OverrideBackgroundOpen(int boardIndex)
        {
            // Initial Variables
            string boardTitle = m_project.boards[boardIndex].realName;
            bool withFades = CanvasFader.Instance.gameObject.activeInHierarchy;
            CanvasFader.FaderEvent fadeIn = new CanvasFader.FaderEvent();
            CanvasFader.FaderEvent fadeOut = new CanvasFader.FaderEvent();

            // Remove Background
            backgroundOverride.gameObject.SetActive(false);
            // Set Background
            int initIdx = m_initializationData.FindIndex(x => x.boardName == boardTitle);
            InitializationData iDatum = m_initializationData[initIdx];
            backgroundOverride.sprite = iDatum.background;
            // Show Background if there are no Fades
            if (withFades)
            {
                backgroundOverride.gameObject.SetActive(true);
            }
            else
            {
                fadeIn.AddListener(() => { backgroundOverride.gameObject.SetActive(true); });
            }

            // Open Board
            Board sBoard = m_project.boards[boardIndex];
            // The dialog starts at the target of the root's first out connection, which skips the
            // "[initialize]" element itself. A root with no connections throws here.
            string id = sBoard.GetElement(sBoard.rootElementId).outConnections[0].targetElementId;
            Runner.SetCurrentNode(m_project.GetElement(id));
            // Start Board
            if (withFades)
            {
                RunDialog();
            }
            else
            {
                fadeOut.AddListener(() => { RunDialog(); });
                CanvasFader.Instance.Show(CanvasFader.Instance.showDuration, fadeIn, 0.25f, fadeOut);
            }
        }

        private void NoBackgroundOpen(int boardIndex)
        {
            // Open Board
            Board sBoard = m_project.boards[boardIndex];
            // Uses the same start rule as OverrideBackgroundOpen, but hides any background left
            // over from an earlier dialog.
            string id = sBoard.GetElement(sBoard.rootElementId).outConnections[0].targetElementId;
            // Remove Background
            backgroundOverride.gameObject.SetActive(false);
            // Open Board
            Runner.SetCurrentNode(m_project.GetElement(id));
            // Start Board
            RunDialog();
        }

        /// <summary>
        /// Portraits are hidden first so that the first TweenPortrait reads them as Disabled and
        /// slides them in from off-screen. The player card and watch hidden here are shown again in
        /// CloseCallback.
        /// </summary>
        private void RunDialog()
        {
            // Setup Callback
            this.onElementTriggered -= RefreshUI;
            this.onElementTriggered += RefreshUI;
            // Clear Names and Portraits
            leftPortrait.gameObject.SetActive(false);
            rightPortrait.gameObject.SetActive(false);
            leftNameObject.gameObject.SetActive(false);
            rightNameObject.gameObject.SetActive(false);
            // Disable Card
            CanvasPlayer cPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            // No active CanvasPlayer may exist, so the card is only toggled when one is found.
            if (cPlayer != null)
            {
                cPlayer.cardTransform.gameObject.SetActive(false);
                cPlayer.smartWatchUI.gameObject.SetActive(false);
            }
            // Clear Text
            dialogText.text = "";
            // Enable Dialog
            gameObject.SetActive(true);

            // Start Project
            Runner.Play(onElementTriggered);
        }

        /// <summary>
        /// Runs for each element the runner reports. It stores the element and its pages so that
        /// Next can act on them later.
        /// </summary>
        private void RefreshUI(Element element)
        {
            // Disable Buttons
            foreach (Button option in optionButtons)
            {
                option.gameObject.SetActive(false);
            }
            // Set element
            m_element = element;
            // Set Messages
            m_messages = GetMessages(element.content);
            // Refresh Portraits
            RefreshPortraits(element);
            // Refresh Names or Wait for Portrait Refresh to Finish
            if (m_portraitSequence.active)
            {
                leftNameObject.gameObject.SetActive(false);
                rightNameObject.gameObject.SetActive(false);
                dialogText.text = "";
                m_portraitSequence.OnComplete(() =>
                {
                    // Set and Display Names
                    RefreshNames(element);
                    // Refresh Text + Options
                    RefreshText(element, m_messages);
                });
            }
            else
            {
                // Set and Display Names
                RefreshNames(element);
                // Refresh Text + Options
                RefreshText(element, m_messages);
            }
        }

        private void RefreshNames(Element element)
        {
            RefreshName(leftNameObject, m_lNameTxt, element);
            RefreshName(rightNameObject, m_rNameTxt, element);
        }

        /// <summary>
        /// Index 0 is the left side and 1 the right. The text shown is the element's title with
        /// "[player]" replaced, not the component name. The panel shows only when that side's
        /// speaker is Active. For example, with components "Hero" and "Guard [unselected]", only
        /// the left panel appears.
        /// </summary>
        private void RefreshName(RectTransform nameObject, TMP_Text nameTxt, Element element)
        {
            // Setup
            int nameOrder = (nameObject == rightNameObject) ? 1 : 0;
            string nameValue = GetName(element, nameOrder);
            string newValue = ReplaceWithPlayer(element.titleNoStyle);
            // Get States
            PortraitState targetState = GetTargetPortraitState(nameValue);
            // Update Name
            nameTxt.text = newValue;
            nameObject.gameObject.SetActive(targetState == PortraitState.Active);
        }

        /// <summary>
        /// Returns the realName of the nameOrder-th component that dialogAssets counts as a
        /// character name. For example, with components [background, Hero, Guard], order 0 gives
        /// Hero and order 1 gives Guard. When there are fewer such components, it returns the
        /// string "null", which GetTargetPortraitState maps to Disabled.
        /// </summary>
        private string GetName(Element element, int nameOrder)
        {
            int currOrder = 0;
            for (int i = 0; i < element.components.Length; i++)
            {
                AW.Component component = element.components[i];
                if (dialogAssets.IsCharacterNameComponent(component))
                {
                    if (currOrder == nameOrder)
                    {
                        return component.realName;
                    }
                    currOrder++;
                }
            }
            return "null";
        }

        /// <summary>
        /// Builds a new sequence for each element and joins both tweens so the two sides move
        /// together. A side with nothing to change adds no tween.
        /// </summary>
        private void RefreshPortraits(Element element)
        {
            m_portraitSequence = DOTween.Sequence();
            Tween lTween = TweenPortrait(leftPortrait, element);
            Tween rTween = TweenPortrait(rightPortrait, element);
            if (lTween != null)
            {
                m_portraitSequence.Join(lTween);
            }
            if (rTween != null)
            {
                m_portraitSequence.Join(rTween);
            }
        }

        /// <summary>
        /// Picks one of five transitions from the current and target states. It returns null when
        /// both sides are Disabled, or when the state and sprite are unchanged.
        /// </summary>
        private Tween TweenPortrait(Image portrait, Element element)
        {
            // Setup
            int nameOrder = (portrait == rightPortrait) ? 1 : 0;
            string nameValue = GetName(element, nameOrder);
            // The duration has a floor of one fixed timestep, so a configured 0 still gives a
            // short tween (0.02s at Unity's default step).
            float transitionDuration = Mathf.Max(Time.fixedDeltaTime, portraitTransitionDuration);
            Sprite targetSprite = dialogAssets.GetCharacterPortrait(nameValue);
            // Get States
            PortraitState currState = GetCurrentPortraitState(portrait);
            PortraitState targetState = GetTargetPortraitState(nameValue);
            // If the STATE goes from Disabled to Non-Disabled
            if (currState == PortraitState.Disabled && targetState != PortraitState.Disabled)
            {
                // Change Color
                portrait.color = (targetState == PortraitState.Active) ? activeColor : inactiveColor;
                // Update Portrait
                portrait.sprite = targetSprite;
                // Resizes the image to the new sprite's pixel size before it is positioned.
                portrait.SetNativeSize();
                // Get Off-Screen Position
                Vector3 offPos = GetOffScreenPosition(portrait);
                // Entering: the left portrait jumps to x=-1500, then slides to -640 if it is
                // speaking or -660 if it is not.
                Vector3 targPos = (targetState == PortraitState.Inactive) ? GetInactivePosition(portrait) : GetActivePosition(portrait);
                // Show Portrait
                portrait.rectTransform.anchoredPosition = offPos;
                portrait.gameObject.SetActive(true);
                // Tween Portrait
                return portrait.rectTransform.DOAnchorPos(targPos, transitionDuration).SetEase(portraitEase);
            }
            // If the STATE goes from Non-Disabled to Disabled
            else if (currState != PortraitState.Disabled && targetState == PortraitState.Disabled)
            {
                // Change Color
                portrait.color = (targetState == PortraitState.Active) ? activeColor : inactiveColor;
                // Set Starting Position
                Vector3 srcPos = (currState == PortraitState.Inactive) ? GetInactivePosition(portrait) : GetActivePosition(portrait);
                Vector3 offPos = GetOffScreenPosition(portrait);
                portrait.rectTransform.anchoredPosition = srcPos;
                // Hide Portrait
                return portrait.rectTransform.DOAnchorPos(offPos, transitionDuration).SetEase(portraitEase).OnComplete(() => { portrait.gameObject.SetActive(false); });
            }
            // If the STATE doesn't change, but the PORTRAIT DOES
            else if (currState != PortraitState.Disabled && targetState != PortraitState.Disabled && portrait.sprite != targetSprite)
            {
                // Change Color
                portrait.color = inactiveColor;
                // Set Starting Position
                Vector3 srcPos = (currState == PortraitState.Inactive) ? GetInactivePosition(portrait) : GetActivePosition(portrait); ;
                Vector3 offPos = GetOffScreenPosition(portrait);
                Vector3 targPos = (targetState == PortraitState.Inactive) ? GetInactivePosition(portrait) : GetActivePosition(portrait);
                // Show Portrait
                portrait.rectTransform.anchoredPosition = srcPos;
                // Tween Portrait
                Sequence seq = DOTween.Sequence();
                seq.Append(portrait.rectTransform.DOAnchorPos(offPos, transitionDuration).SetEase(portraitEase).OnComplete(() =>
                {
                    portrait.color = (targetState == PortraitState.Inactive) ? inactiveColor : activeColor;
                    portrait.sprite = targetSprite;
                    portrait.SetNativeSize();
                }));
                seq.Append(portrait.rectTransform.DOAnchorPos(targPos, transitionDuration));
                return seq;
            }
            // If the Current state is Active and the Target State is Inactive
            else if (currState == PortraitState.Active && targetState == PortraitState.Inactive)
            {
                // Change Color
                portrait.color = (targetState == PortraitState.Active) ? activeColor : inactiveColor;
                // Set Positions
                Vector3 srcPos = GetActivePosition(portrait);
                Vector3 targPos = GetInactivePosition(portrait);
                portrait.rectTransform.anchoredPosition = srcPos;
                //Tween
                return portrait.rectTransform.DOAnchorPos(targPos, transitionDuration / 3f).SetEase(portraitEase);
            }
            // If the Current state is Inactive and the Target State is Active
            else if (currState == PortraitState.Inactive && targetState == PortraitState.Active)
            {
                // Change Color
                portrait.color = (targetState == PortraitState.Active) ? activeColor : inactiveColor;
                // Set Positions
                Vector3 srcPos = GetInactivePosition(portrait);
                Vector3 targPos = GetActivePosition(portrait);
                portrait.rectTransform.anchoredPosition = srcPos;
                //Tween
                return portrait.rectTransform.DOAnchorPos(targPos, transitionDuration / 3f).SetEase(portraitEase);
            }
            return null;
        }

        /// <summary>
        /// Shows the first remaining page and removes it. Typing takes length / speed seconds, for
        /// example 40 characters at speed 20 take 2s. Speed is clamped to at least 1, so each
        /// character takes at most 1s. Options appear only after the last page finishes typing;
        /// earlier pages wait for Next.
        /// </summary>
        private void RefreshText(Element element, List<string> messages)
        {
            // An element with no messages clears the text and shows its options at once
            if (messages == null || messages.Count <= 0) { dialogText.text = ""; RefreshButtons(element); return; }
            // Get Speed
            float textSpeed = Mathf.Max(1f, this.textSpeed);            // Clamp to a minimum of 1
            // Set Text in Empty
            string newValue = ReplaceWithPlayer(messages[0]);
            messages.RemoveAt(0);
            dialogText.text = "";
            // Tween Text
            m_textTween?.Kill();

            // More pages remain, so no option buttons are attached; Next will show the following
            // page.
            if (messages.Count > 0)
            {
                m_textTween = dialogText.DOText(newValue, newValue.Length * (1f / textSpeed));
            }
            else
            {
                m_textTween = dialogText.DOText(newValue, newValue.Length * (1f / textSpeed))?
                .OnComplete(() =>
                {
                    // Refresh Options
                    RefreshButtons(element);
                });
            }
        }

        /// <summary>
        /// Button i always serves connection i. A connection with a blank label leaves its button
        /// hidden instead of shifting later options down, so the index passed to ChooseTransition
        /// matches the runner's connection list. Connections beyond the number of buttons get no
        /// button.
        /// </summary>
        private void RefreshButtons(Element element)
        {
            // Clear Options
            foreach (Button option in optionButtons)
            {
                option.gameObject.SetActive(false);
            }
            // Refresh
            for (int i = 0; i < element.outConnections.Count; i++)
            {
                // A copy of i is captured by the lambda so each button keeps its own index.
                int index = i;
                // Stop when there are no more option buttons
                if (index >= optionButtons.Count) break;
                // Handle Connection
                Connection connection = element.outConnections[index];
                // Skip Blank Connections
                if (string.IsNullOrEmpty(connection.labelNoStyle)) continue;
                // Setup Button
                Button button = optionButtons[index];
                TMP_Text tmpTxt = button.GetComponentInChildren<TMP_Text>(true);
                tmpTxt.text = connection.label;
                // Buttons are reused across elements, so old listeners are removed before the new
                // transition is added.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => { DialogTransition(index); });
                button.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Acts on the first case that applies: ignore input during fades; finish the portrait
        /// slide, which also reveals names and text; finish typing, which may reveal options; show
        /// the next page; follow a single unlabeled connection; or close when there are no
        /// connections. With labeled options showing, Next does nothing, and a button must be
        /// clicked.
        /// </summary>
        public void Next()
        {
            if (!CanReceiveInput()) return;
            if (m_portraitSequence != null && m_portraitSequence.active)
            {
                m_portraitSequence.Complete();
            }
            else if (m_textTween != null && m_textTween.active)
            {
                m_textTween.Complete();
            }
            else if (m_messages.Count > 0)
            {
                RefreshText(m_element, m_messages);
            }
            // If we have only one choice which is blank,
            else if (IsSingleConnection(m_element))
            {
                // A lone blank connection acts as "continue", so index 0 goes to the runner
                // without a button.
                Runner.ChooseTransition(0);
            }
            // Close when there are no more connections
            else if (m_element.outConnections == null || m_element.outConnections.Count <= 0)
            {
                Close();
            }
        }

        private void DialogTransition(int index)
        {
            Runner.ChooseTransition(index);
        }

        /// <summary>
        /// Returns the index of the first board whose realName equals the title. An exception is
        /// logged and ends the search. Both a failure and no match return -1 after logging.
        /// </summary>
        private int GetBoardIndex(string boardTitle, Project project)
        {
            try
            {
                for (int i = 0; i < project.boards.Length; i++)
                {
                    if (project.boards[i].realName == boardTitle)
                    {
                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log($"{e}");
            }
            Debug.Log($"The board doesn't exist");
            return -1;
        }

        private string ReplaceWithPlayer(string value)
        {
            // Matches "[player]" in any case. Each "$" in the name is doubled because "$" starts a
            // substitution in a Regex replacement, so a name like "A$1" is inserted literally as
            // "A$1".
            return Regex.Replace(value, $@"\[player\]", SavegameManager.Instance.data.playerName.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        private bool IsNullName(string value)
        {
            return value == "null";
        }

        private bool IsNameActive(string value)
        {
            return !value.Contains($"[unselected]");
        }

        /// <summary>
        /// Exactly one connection with an empty label counts as a plain continue, which Next
        /// follows without showing a button.
        /// </summary>
        private bool IsSingleConnection(Element element)
        {
            return element.outConnections.Count == 1 && string.IsNullOrEmpty(element.outConnections[0].labelNoStyle);
        }

        /// <summary>
        /// A visible portrait counts as Active only if its color equals activeColor exactly. Any
        /// other color counts as Inactive, so the two configured colors must differ.
        /// </summary>
        private PortraitState GetCurrentPortraitState(Image portrait)
        {
            if (portrait.gameObject.activeInHierarchy)
            {
                return (portrait.color == activeColor) ? PortraitState.Active : PortraitState.Inactive;
            }
            return PortraitState.Disabled;
        }

        /// <summary>
        /// Both checks are substring checks. Any name containing "null", including GetName's
        /// fallback, gives Disabled. "[unselected]" gives Inactive.
        /// </summary>
        private PortraitState GetTargetPortraitState(string nameValue)
        {
            if (!nameValue.Contains($"null"))
            {
                return (!nameValue.Contains($"[unselected]")) ? PortraitState.Active : PortraitState.Inactive;
            }
            return PortraitState.Disabled;
        }

        /// <summary>
        /// Looks up the row of the board Play stored. Without a row, the dialog is only
        /// deactivated: no save update and no close callback.
        /// </summary>
        private void Close()
        {
            // Initial Variables
            int initialBoardIdx = m_project.startingBoardIdx;
            string initialBoardTitle = m_project.boards[initialBoardIdx].realName;
            int initIdx = m_initializationData.FindIndex(x => x.boardName == initialBoardTitle);
            // Continue
            if (initIdx < 0)
            {
                gameObject.SetActive(false);
                return;
            }
            // Close
            if (m_initializationData[initIdx].background != null)
            {
                BackgroundOverrideClose();
            }
            else
            {
                NoBackgroundClose();
            }
        }

        /// <summary>
        /// Returns without closing while the fader object is active. Otherwise it hides the text,
        /// dims both portraits, and starts a fade with CloseCallback as its first event. The save
        /// entry is updated right away, not after the fade.
        /// </summary>
        private void BackgroundOverrideClose()
        {
            // Wait for the end of a Fade In to start the Closing Process from another class
            if (CanvasFader.Instance.gameObject.activeInHierarchy) return;

            // Hide Entries
            leftNameObject.gameObject.SetActive(false);
            rightNameObject.gameObject.SetActive(false);
            dialogText.text = "";
            // Change Colors
            leftPortrait.color = inactiveColor;
            rightPortrait.color = inactiveColor;
            // Fade Out
            CanvasFader.FaderEvent fadeEvent = new CanvasFader.FaderEvent();
            fadeEvent.AddListener(CloseCallback);
            CanvasFader.Instance.Show(fadeEvent, null);

            // Save
            UpdateSaveGame();
        }

        /// <summary>
        /// Runs the caller's close callback first, then restores the player card and watch hidden
        /// by RunDialog, and hides the background and dialog.
        /// </summary>
        private void CloseCallback()
        {
            if (m_closeEvent != null) m_closeEvent.Invoke();
            CanvasPlayer cPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            if (cPlayer != null)
            {
                cPlayer.cardTransform.gameObject.SetActive(true);
                cPlayer.smartWatchUI.gameObject.SetActive(true);
            }
            backgroundOverride.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// This method itself leaves names hidden and text empty, so a second call, during or after
        /// closing, returns early and starts no second sequence.
        /// </summary>
        private void NoBackgroundClose()
        {
            // Fail Check
            if (!leftNameObject.gameObject.activeInHierarchy && !rightNameObject.gameObject.activeInHierarchy && string.IsNullOrEmpty(dialogText.text)) return;
            // Hide Entries
            leftNameObject.gameObject.SetActive(false);
            rightNameObject.gameObject.SetActive(false);
            dialogText.text = "";
            // Change Colors
            leftPortrait.color = inactiveColor;
            rightPortrait.color = inactiveColor;
            // Portrait Tween
            m_portraitSequence = DOTween.Sequence();
            // Both portraits slide off, even one that is already hidden, and CloseCallback runs
            // when the slowest finishes.
            m_portraitSequence.Join(PortraitCloseTween(leftPortrait));
            m_portraitSequence.Join(PortraitCloseTween(rightPortrait));
            m_portraitSequence.OnComplete(CloseCallback);

            // Save
            UpdateSaveGame();
        }

        /// <summary>
        /// Slides a portrait to its off-screen X without easing, using the same minimum duration as
        /// TweenPortrait.
        /// </summary>
        private Tween PortraitCloseTween(Image portrait)
        {
            Vector3 offPos = GetOffScreenPosition(portrait);
            float transitionDuration = Mathf.Max(Time.fixedDeltaTime, portraitTransitionDuration);
            return portrait.rectTransform.DOAnchorPos(offPos, transitionDuration);
        }

        /// <summary>
        /// For example, "Hi\n\nBye" gives ["Hi", "Bye"]. Content made only of line breaks gives an
        /// empty list, which RefreshText treats as no text, showing the options at once.
        /// </summary>
        private List<string> GetMessages(string elementContent)
        {
            string[] split = elementContent.Split(M_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            List<string> messages = new List<string>(split);
            return messages;
        }

        /// <summary>
        /// Finds the first row matching both stageID and trigger. When readSavegame is true, a save
        /// entry with the same board name allows the dialog only until its isTriggered is set. A
        /// board with no save entry can trigger any number of times.
        /// </summary>
        public bool HasDialog(string stageID, TriggerType condition, bool readSavegame = true)
        {
            if (m_initializationData == null)
            {
                Initialize();
            }
            int initIdx = m_initializationData.FindIndex(x => x.stageID == stageID && x.trigger == condition);
            if (initIdx >= 0)
            {
                InitializationData iData = m_initializationData[initIdx];

                if (readSavegame)
                {
                    // Check if Saved
                    int sIndex = SavegameManager.Instance.data.dialogData.FindIndex(x => x.boardName == iData.boardName);
                    if (sIndex >= 0)
                    {
                        // If Saved, only allow to trigger it once
                        return !SavegameManager.Instance.data.dialogData[sIndex].isTriggered;
                    }
                }
                // If not Saved or read savegame is false, ignore Savegame
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup as HasDialog. It returns "" when nothing matches, and Play ignores
        /// that title.
        /// </summary>
        public string GetBoardName(string stageID, TriggerType triggerType)
        {
            if (m_initializationData == null)
            {
                Initialize();
            }
            int initIdx = m_initializationData.FindIndex(x => x.stageID == stageID && x.trigger == triggerType);
            if (initIdx >= 0)
            {
                return m_initializationData[initIdx].boardName;
            }
            return "";
        }

        /// <summary>
        /// Rows follow board order, so when several boards share a stage and trigger, or a name,
        /// FindIndex lookups pick the earliest.
        /// </summary>
        private List<InitializationData> GetInitializationData()
        {
            List<InitializationData> data = new List<InitializationData>();
            Board[] boards = m_project.boards;
            for (int i = 0; i < boards.Length; i++)
            {
                InitializationData? iDatum = ReadInitializationData(boards[i]);
                if (iDatum != null)
                {
                    data.Add(iDatum.Value);
                }
            }
            return data;
        }

        /// <summary>
        /// The root title must equal "[initialize]" exactly. The stage ID is the root's raw
        /// content. An exception while reading a board is logged and that board is skipped.
        /// </summary>
        private InitializationData? ReadInitializationData(Board board)
        {
            try
            {
                Element root = board.GetElement(board.rootElementId);
                // Initialize only looks at stuff that is in the first element
                if (root.titleNoStyle == $"[initialize]")
                {
                    InitializationData iDatum = new InitializationData();  // Create instance
                    iDatum.boardName = board.realName;                     // Store the Board Name as the ID of the Board
                    iDatum.stageID = root.content;                         // Store the root content as the ID of the stage displaying this board
                    iDatum.trigger = GetTriggerType(root);                 // Get Trigger Type
                    AW.Component component = dialogAssets.GetBackgroundComponent(root);
                    if (component != null)
                    {
                        iDatum.background = dialogAssets.GetBackgroundImage(component);
                    }
                    return iDatum;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{e}");
            }
            return null;
        }

        private TriggerType GetTriggerType(Element element)
        {
            AW.Component[] components = element.components;
            for (int i = 0; i < components.Length; i++)
            {
                if (M_TRIGGERS.ContainsKey(components[i].realName))
                {
                    return M_TRIGGERS[components[i].realName];
                }
            }
            return TriggerType.Null;
        }

        /// <summary>
        /// These position helpers only change X, keeping the current anchored Y and local Z. An
        /// image that is neither portrait keeps its current position.
        /// </summary>
        private Vector3 GetOffScreenPosition(Image portrait)
        {
            if (portrait == leftPortrait)
            {
                return new Vector3(-M_OFF_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            else if (portrait == rightPortrait)
            {
                return new Vector3(M_OFF_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            return new Vector3(portrait.rectTransform.anchoredPosition.x, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
        }

        private Vector3 GetActivePosition(Image portrait)
        {
            if (portrait == leftPortrait)
            {
                return new Vector3(-M_ACTIVE_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            else if (portrait == rightPortrait)
            {
                return new Vector3(M_ACTIVE_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            return new Vector3(portrait.rectTransform.anchoredPosition.x, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
        }

        private Vector3 GetInactivePosition(Image portrait)
        {
            if (portrait == leftPortrait)
            {
                return new Vector3(-M_INACTIVE_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            else if (portrait == rightPortrait)
            {
                return new Vector3(M_INACTIVE_POS, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
            }
            return new Vector3(portrait.rectTransform.anchoredPosition.x, portrait.rectTransform.anchoredPosition.y, portrait.transform.localPosition.z);
        }

        /// <summary>
        /// Reads the entry for the open board, sets isTriggered, and assigns it back at the same
        /// index. A board without an existing entry records nothing, so HasDialog keeps allowing
        /// it.
        /// </summary>
        private void UpdateSaveGame()
        {
            try
            {
                Board activeBoard = m_project.boards[m_project.startingBoardIdx];
                int sIndex = SavegameManager.Instance.data.dialogData.FindIndex(x => x.boardName == activeBoard.realName);
                if (sIndex >= 0)
                {
                    SavegameData.DialogData sDatum = SavegameManager.Instance.data.dialogData[sIndex];
                    sDatum.isTriggered = true;
                    SavegameManager.Instance.data.dialogData[sIndex] = sDatum;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{e}");
            }
        }

        /// <summary>
        /// Input is blocked while the fader object is active or any TransportFader exists. The
        /// scene is searched on every call.
        /// </summary>
        private bool CanReceiveInput()
        {
            return !CanvasFader.Instance.gameObject.activeInHierarchy && FindObjectOfType<TransportFader>() == null;
        }

        #region UPDATE METHODS

        /// <summary>
        /// The next sound plays on every press, even when Next ignores input or finds nothing to
        /// do.
        /// </summary>
        private void Update()
        {
            if (m_nextAction.IsButtonDown())
            {
                Next();
                m_nextAudio?.Play();
            }
        }

        #endregion

        #endregion
    }
}
