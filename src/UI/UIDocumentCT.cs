/*
 * Turns a document's option markers into clickable choice questions. InitializeQuestions picks
 * which options become questions and orders each question's candidate texts. UpdateUI rebuilds the
 * shown text from the current selections and records where each option's words sit. A click on
 * those words opens a dropdown, and the choice made there is written back and shown again.
 * m_questionInfo holds one entry per document option, in option order, and is shared by rendering,
 * click handling, hints and the report. Initialize relies on the listeners, dropdown follower and
 * canvas width that Awake sets up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using TMPro;

using Grammarian.Document;
using Grammarian.Gameplay;

namespace Grammarian.UI
{
    public class UIDocumentCT : UIDocument
    {
        [Header("CT Comoponents")]
        public DropdownCT2 dropdown;

        [Header("Sounds")]
        public AudioReferer correctSound;
        public AudioReferer wrongSound;
        public AudioReferer wornoutSound;
        public AudioReferer drainStaSound;

        /// <summary>
        /// One entry per document option. minWordID and maxWordID are the option's word range in
        /// the shown text, and UpdateUI recomputes them. options holds the candidate texts, with
        /// the document's first text placed at answerID. isHighlighted becomes true once the player
        /// has clicked or changed this question.
        /// </summary>
        public struct QuestionInfo
        {
            public int minWordID;
            public int maxWordID;
            public int selectedOpt;
            public int answerID;    // Selected option in cleaned text
            public bool isHighlighted;
            public bool isQuestion;

            public List<string> options;

            public string SelectedOption
            {
                get
                {
                    return options[selectedOpt];
                }
            }
        }

        /// <summary>
        /// Indexed like m_doc.options; UpdateUI reads entry i for option i.
        /// </summary>
        private List<QuestionInfo> m_questionInfo;
        /// <summary>
        /// Index of the question whose dropdown is open, or -1; onDropDownValueChanged ignores
        /// changes while it is -1.
        /// </summary>
        private int m_activeQuestion;

        // UI
        private const float M_DropdownOffsetX = 0f;

        private FollowObject m_dropdownFollow;
        private RectTransform m_canvasRect;
        private float m_canvasWorldWidth;

        private HintManager m_hintManager;

        protected override void Awake()
        {
            base.Awake();

            m_interactableText.onClick.AddListener(OnTextClicked);

            m_activeQuestion = -1;
            m_dropdownFollow = dropdown.GetComponent<FollowObject>();
            m_canvasRect = Canvas.GetComponent<RectTransform>();
            // World-space width of the canvas, measured from its position to the point one rect
            // width along local x. ShowDropdown treats the canvas position as its horizontal
            // centre when keeping the dropdown on screen.
            m_canvasWorldWidth = m_canvasRect.TransformPoint(new Vector3(m_canvasRect.rect.width, 0f, 0f)).x - m_canvasRect.position.x;

            m_hintManager = GetComponent<HintManager>();

            dropdown.onValueChanged.AddListener(onDropDownValueChanged);
        }

        public override void Initialize(GDocument gDoc, int questionCount)
        {
            base.Initialize(gDoc, questionCount);

            InitializeQuestions();
            UpdateUI();

            m_dropdownFollow.follow = tmpText.transform;
        }

        private void InitializeQuestions()
        {
            FindObjectOfType<CanvasGameplay>().GetLevelIntID();

            List<GOption> allowedOptions = m_doc.options;
            allowedOptions = allowedOptions.Shuffle();
            // At least one question, and never more than there are options.
            m_questionCount = Mathf.Clamp(m_questionCount, 1, allowedOptions.Count);

            // Removing Count - m_questionCount items from index m_questionCount - 1 leaves exactly
            // m_questionCount. With 5 options and 3 questions it removes indices 2 and 3 and keeps
            // 0, 1 and 4.
            if (allowedOptions.Count > m_questionCount) { allowedOptions.RemoveRange(m_questionCount - 1, allowedOptions.Count - m_questionCount); }

            m_questionInfo = new List<QuestionInfo>();

            for (int i = 0; i < m_doc.options.Count; i++)
            {
                var currOption = m_doc.options[i];  // Each option may consist of multiple options
                var qInfo = new QuestionInfo()
                {
                    minWordID = -1,
                    maxWordID = -1,
                    selectedOpt = 0,
                    isHighlighted = false
                };

                if (allowedOptions.Contains(currOption))
                {
                    // Exclude text [0], which is the local result
                    qInfo.answerID = UnityEngine.Random.Range(1, currOption.texts.Count);
                    qInfo.isQuestion = true;
                    qInfo.options = currOption.texts.GetRange(1, currOption.texts.Count - 1);
                    qInfo.options = qInfo.options.Shuffle();
                    // The correct text lands at answerID, which is at least 1, so index 0 always
                    // holds an alternative. With texts [A, B, C], B and C are shuffled and A is
                    // inserted at index 1 or 2. Because selectedOpt starts at 0, a question never
                    // starts out showing its answer.
                    qInfo.options.Insert(qInfo.answerID, currOption.texts[0]);
                }
                else
                {
                    // Options that are not questions show only their first text and never open a
                    // dropdown.
                    qInfo.answerID = 0;
                    qInfo.isQuestion = false;

                    List<string> opts = new List<string>();
                    opts.Add(currOption.texts[0]);
                    qInfo.options = opts;
                }

                m_questionInfo.Add(qInfo);
            }
        }

        private void OnTextClicked(TextInfo info)
        {
            // A click while the dropdown is open only closes it and costs no stamina.
            if (dropdown.gameObject.activeInHierarchy)
            {
                HideDropDown();
                m_activeQuestion = -1;
                return;
            }

            Vector3 clickWorldPosition = m_playerCanvas.GetWorldPosition(info.clickPosition);
            // When worn out, the click is refused before any combo or stamina change.
            if (m_playerManager.stamina <= 0)
            {
                m_playerCanvas.ShowGameplayTooltip(clickWorldPosition, CanvasPlayer.GameplayTooltipType.WornOut);
                wornoutSound?.Play();
                return;
            }

            // Finds the option whose word range contains the clicked word, using the ranges from
            // the last UpdateUI.
            int foundID = m_questionInfo.FindIndex(x => (info.wordIndex >= x.minWordID && info.wordIndex <= x.maxWordID));
            if (foundID >= 0 && m_questionInfo[foundID].isQuestion)
            {
                // Cleared before ShowDropdown so that, if assigning dropdown.value fires
                // onValueChanged, onDropDownValueChanged ignores it instead of taking it as a
                // choice.
                m_activeQuestion = -1;
                ShowDropdown(info, foundID);

                m_activeQuestion = foundID;

                // Only the first click on a question adds to the combo. Later clicks on it just
                // play the drain sound, and stamina is still reduced below.
                var f = m_questionInfo[foundID];
                // Add combo
                if (!f.isHighlighted)
                {
                    m_comboManager.DoCombo();

                    // Spawn correct icon
                    m_playerCanvas.SpawnFX(clickWorldPosition, CanvasPlayer.FXType.Correct);

                    correctSound?.Play();
                }
                else
                {
                    drainStaSound?.Play();
                }

                f.isHighlighted = true;
                m_questionInfo[foundID] = f;

                UpdateUI();
                // Highlighting runs one fixed timestep after UpdateUI assigns the new text.
                // RefreshHighlights then redraws every highlighted range at its new word indices.
                Invoke("RefreshHighlights", Time.fixedDeltaTime);
            }
            else
            {
                // Clicks outside any question, or on an option that is not a question, break the
                // combo. DoBruteAnswer decides whether the player also loses mood.
                m_comboManager.ResetCombo();

                if (m_comboManager.DoBruteAnswer())
                {
                    ReducePlayerMoodOnBruteAnswering();

                    // Spawn mood icon
                    m_playerCanvas.SpawnFX(clickWorldPosition, CanvasPlayer.FXType.Mood);
                    m_playerCanvas.ShowGameplayTooltip(clickWorldPosition, CanvasPlayer.GameplayTooltipType.Wrong);
                    
                    wrongSound?.Play();
                }
                else
                {
                    // Spawn stamina icon
                    m_playerCanvas.SpawnFX(clickWorldPosition, CanvasPlayer.FXType.Stamina);
                    drainStaSound?.Play();
                }
            }

            // Reached by every click that gets past the two early returns.
            ReducePlayerStaminaOnAnswering();
        }

        private void ShowDropdown(TextInfo clickInfo, int questionID)
        {
            // Get the selected word(s) world position
            var qInfo = m_questionInfo[questionID];
            // The bounds start inverted so the first character measured on the line replaces them.
            Vector2 cornerMin = Vector2.positiveInfinity;
            Vector2 cornerMax = Vector2.negativeInfinity;

            TMP_WordInfo wordInfo = tmpText.textInfo.wordInfo[clickInfo.wordIndex];
            // Uses the clicked character, or the word's first character when none was hit. Only
            // that character's line is measured, so an answer spanning several lines gets a box
            // around its part on the clicked line.
            TMP_CharacterInfo firstChar = tmpText.textInfo.characterInfo[clickInfo.characterIndex >= 0 ? clickInfo.characterIndex : wordInfo.firstCharacterIndex];
            // The vertical extent is the whole line, from descender to ascender, in the text's
            // local space.
            cornerMin.y = tmpText.textInfo.lineInfo[firstChar.lineNumber].descender;
            cornerMax.y = tmpText.textInfo.lineInfo[firstChar.lineNumber].ascender;

            for (int i = qInfo.minWordID; i <= qInfo.maxWordID; i++)
            {
                TMP_WordInfo wInfo = tmpText.textInfo.wordInfo[i];

                for (int j = wInfo.firstCharacterIndex; j <= wInfo.lastCharacterIndex; j++)
                {
                    TMP_CharacterInfo cInfo = tmpText.textInfo.characterInfo[j];
                    if (cInfo.lineNumber != firstChar.lineNumber) { continue; }

                    cornerMin.x = Mathf.Min(cornerMin.x, cInfo.bottomLeft.x);
                    cornerMax.x = Mathf.Max(cornerMax.x, cInfo.topRight.x);
                }
            }

            // Adjust dropdown box width
            float dropdownWorldWidth = dropdown.SetWidth(m_questionInfo[questionID].SelectedOption, m_questionInfo[questionID].options.ToArray());
            // Converts the width returned by SetWidth into world units through the follower's
            // transform. The edge check below treats this value as the full span, half on each
            // side of the centre.
            float dropdownWorldHalfWidth = (m_dropdownFollow.RectTransform.TransformPoint(new Vector3(dropdownWorldWidth, 0f, 0f)).x - m_dropdownFollow.RectTransform.position.x);
            // The offset starts as the box centre in text-local space. It is converted to world
            // space and then made relative to the text's world position.
            m_dropdownFollow.offset = (cornerMin + cornerMax) * 0.5f;
            m_dropdownFollow.offset.x += M_DropdownOffsetX;
            m_dropdownFollow.offset = tmpText.rectTransform.TransformPoint(m_dropdownFollow.offset);
            m_dropdownFollow.offset -= tmpText.transform.position;

            float newoffserCornerX = tmpText.transform.position.x + m_dropdownFollow.offset.x;
            float dropdownCornerMin = newoffserCornerX - dropdownWorldHalfWidth * 0.5f;
            float dropdownCornerMax = newoffserCornerX + dropdownWorldHalfWidth * 0.5f;

            float screenCornerMin = m_canvasRect.position.x - m_canvasWorldWidth * 0.5f;
            float screenCornerMax = m_canvasRect.position.x + m_canvasWorldWidth * 0.5f;

            // Pushes the dropdown back inside the canvas. With canvas edges at -5 and 5, a centre
            // at -4.5 and a span of 2, the left edge is -5.5, so the offset moves right by 0.5.
            // Only one side is corrected.
            if (dropdownCornerMin < screenCornerMin)
            {
                m_dropdownFollow.offset.x += (screenCornerMin - dropdownCornerMin);
            }
            else if (dropdownCornerMax > screenCornerMax)
            {
                m_dropdownFollow.offset.x -= (dropdownCornerMax - screenCornerMax);
            }

            m_dropdownFollow.UpdatePosition();

            dropdown.ClearOptions();
            dropdown.AddOptions(m_questionInfo[questionID].options);
            // Shows the current choice; the m_activeQuestion reset in OnTextClicked keeps this
            // from being taken as a selection.
            dropdown.value = m_questionInfo[questionID].selectedOpt;
            dropdown.RefreshShownValue();
            dropdown.gameObject.SetActive(true);
            dropdown.Show();
        }

        private void HideDropDown()
        {
            dropdown.Hide();
            dropdown.gameObject.SetActive(false);
        }

        private void onDropDownValueChanged(int value)
        {
            // Ignores changes when no question was opened by a click.
            if (m_activeQuestion < 0 || m_activeQuestion >= m_questionInfo.Count) { return; }

            var info = m_questionInfo[m_activeQuestion];
            // Clamped so a value outside the option list cannot index past it.
            info.selectedOpt = Mathf.Clamp(value, 0, info.options.Count - 1);
            info.isHighlighted = true;
            m_questionInfo[m_activeQuestion] = info;

            UpdateUI();
            Invoke("RefreshHighlights", Time.fixedDeltaTime);

            // One change per opening; later events are ignored until the next click on a question.
            m_activeQuestion = -1;
        }

        /// <summary>
        /// Rebuilds the shown text from the cleaned message by replacing each marker [i], in option
        /// order, with option i's selected text. It also re-derives each option's word range, and
        /// hints tied to a question move to that question's new range.
        /// </summary>
        public void UpdateUI()
        {
            string message = m_doc.cleanedMessage;

            List<int> highlightedQ = new List<int>();

            // Notes which questions have a hint by matching the old word ranges, before those
            // ranges change.
            foreach (HintManager.HighlightInfo hl in m_hintManager.Info)
            {
                int foundID = m_questionInfo.FindIndex(x => (x.minWordID == hl.minWord && x.maxWordID == hl.maxWord));
                if (foundID >= 0)
                {
                    highlightedQ.Add(foundID);
                }
            }

            for (int i = 0; i < m_doc.options.Count; i++)
            {
                string marker = string.Format("[{0}]", i);

                // Words are counted in the partly replaced message, so earlier substitutions shift
                // later indices. If GetWords splits on spaces, then for "I [0] to [1]" with "have
                // gone" chosen for option 0, option 0 covers words 1 to 2 and [1] is then found at
                // word 4.
                List<string> words = TextUtility.GetWords(message);
                var info = m_questionInfo[i];
                string newString = info.options[info.selectedOpt];
                // If the marker is missing, FindIndex returns -1 and the range starts at -1.
                info.minWordID = words.FindIndex(x => (x == marker));
                info.maxWordID = info.minWordID + TextUtility.GetWords(newString).Count - 1;
                m_questionInfo[i] = info;

                message = message.Replace(marker, newString);
            }

            // Hints are rebuilt with the new ranges of the same questions, so a hint follows its
            // question when an earlier choice changes length.
            m_hintManager.Info.Clear();
            foreach (int i in highlightedQ)
            {
                m_hintManager.Info.Add(new HintManager.HighlightInfo()
                {
                    minWord = m_questionInfo[i].minWordID,
                    maxWord = m_questionInfo[i].maxWordID
                });
            }

            // The objective below counts questions the player has touched, not correct ones.
            tmpText.text = message;

            // Update objectives
            UpdateObjective(m_questionInfo.FindAll(x => x.isHighlighted).Count);
        }

        /// <summary>
        /// Redraws highlights from scratch so ranges that moved in UpdateUI leave no stale marks.
        /// </summary>
        private void RefreshHighlights()
        {
            highlightManager.ClearHighlights();

            foreach (var info in m_questionInfo)
            {
                if (info.isHighlighted)
                {
                    highlightManager.HighlightWords(info.minWordID, info.maxWordID);
                }
            }

            m_hintManager.Refresh();
        }

        /// <summary>
        /// A question counts as correct when its selection equals answerID. Since selectedOpt
        /// starts at 0 and answerID is at least 1, an untouched question cannot be correct. Touched
        /// questions with another selection are wrong, and untouched ones are missed.
        /// </summary>
        public override ReportInfo GenerateReport()
        {
            ReportInfo report = new ReportInfo();
            report.totalQuestion = m_questionCount;
            report.correct = m_questionInfo.FindAll(x => x.isQuestion && x.selectedOpt == x.answerID).Count;
            report.missed = m_questionInfo.FindAll(x => x.isQuestion && !x.isHighlighted).Count;
            report.wrong = m_questionInfo.FindAll(x => x.isQuestion && x.isHighlighted && x.selectedOpt != x.answerID).Count;

            return report;
        }

        /// <summary>
        /// Copies the list. The structs are copied, but each options list is still shared.
        /// </summary>
        public List<QuestionInfo> GetQuestionInfo()
        {
            return new List<QuestionInfo>(m_questionInfo);
        }

        /// <summary>
        /// Stores the given list itself, so later changes by the caller show here. UpdateUI indexes
        /// it by option number.
        /// </summary>
        public void SetQuestionInfo(List<QuestionInfo> questions)
        {
            m_questionInfo = questions;
        }

        /// <summary>
        /// Any mode change closes the dropdown.
        /// </summary>
        public override void SetMode(Mode mode)
        {
            base.SetMode(mode);

            HideDropDown();
        }

        /// <summary>
        /// While fewer than m_questionCount questions have been touched, returns the word range of
        /// the first untouched question; otherwise returns MinMax.Null.
        /// </summary>
        public override MinMax FindUnansweredWordIndex()
        {
            if (m_questionInfo.FindAll(x => x.isHighlighted).Count < m_questionCount)
            {
                int foundID = m_questionInfo.FindIndex(x => x.isQuestion && x.isHighlighted == false);
                if (foundID >= 0)
                {
                    return new MinMax() { min = m_questionInfo[foundID].minWordID, max = m_questionInfo[foundID].maxWordID };
                }
            }

            return MinMax.Null;
        }

        /// <summary>
        /// Keeps the dropdown's caption and item text at the document's font size.
        /// </summary>
        public override void SetFontSize(float fontSize)
        {
            base.SetFontSize(fontSize);

            dropdown.captionText.fontSize = fontSize;
            dropdown.itemText.fontSize = fontSize;
        }
    }
}
