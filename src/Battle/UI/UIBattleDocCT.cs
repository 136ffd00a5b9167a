/*
 * Runs a choice-style battle document. Each option placeholder in the message is filled with one
 * text, and for the options picked as questions the player clicks that text to open a dropdown of
 * alternatives and submit one. Initialize builds the question list first; UpdateUI then
 * substitutes the selected texts and records each question's word span, which every click and
 * answer looks up by word index. A chosen answer waits in m_playerAnswer until the dropdown
 * closes, and Update then passes it to Answer. Answer scores it, locks the question to the
 * answering side, redraws the text and later recolors the highlights.
 */
using System;
using System.Collections.Generic;
using Grammarian.Document;
using Grammarian.UI;
using Grammarian.Gameplay;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Grammarian.Battle.Gameplay;

namespace Grammarian.Battle.UI
{
    public class UIBattleDocCT : UIBattleDocument
    {
        public DropdownCT2 dropdown;
        /// <summary>
        /// Marks spans whose locked-in option is not the correct one, for either side.
        /// </summary>
        public HighlightManager wrongHighlight;

        [Header("Sounds")]
        public AudioReferer correctSound;
        public AudioReferer wrongSound;
        public AudioReferer wornoutSound;
        public AudioReferer drainStaSound;

        /// <summary>
        /// Extra horizontal shift added to the dropdown's centre offset; at 0 it changes nothing.
        /// </summary>
        const float M_DropdownOffsetX = 0;

        /// <summary>
        /// One entry per document option, in option order, so entry i matches the placeholder "[i]"
        /// that UpdateUI replaces.
        /// </summary>
        List<CTQuestionInfo> m_questionInfo;
        FollowObject m_dropdownFollow;
        RectTransform m_canvasRect;
        /// <summary>
        /// Canvas width in world units, used by ShowDropdown to keep the dropdown inside the
        /// canvas.
        /// </summary>
        float m_canvasWorldWidth;
        /// <summary>
        /// Set by ShowDropdown and cleared by HideDropDown; Update treats a closed dropdown with
        /// this still set as a submission.
        /// </summary>
        bool m_dropdownActivate;
        /// <summary>
        /// The player's pending dropdown answer; ClearPlayerAnswer sets WordIndex and OptionIndex
        /// to -1 to mean nothing is pending.
        /// </summary>
        CTAnswerInfo m_playerAnswer;

        protected override void Awake()
        {
            base.Awake();
            m_interactableText.onClick.AddListener(OnTextClicked);
            m_dropdownFollow = dropdown.GetComponent<FollowObject>();
            m_canvasRect = Canvas.GetComponent<RectTransform>();
            // Transforms a point one rect width to the right and subtracts the canvas x; with no
            // rotation and an x scale of 0.01, a 1920-wide rect gives 19.2.
            m_canvasWorldWidth = m_canvasRect.TransformPoint(new Vector3(m_canvasRect.rect.width, 0, 0)).x - m_canvasRect.position.x;
            m_dropdownActivate = false;
            m_playerAnswer = new CTAnswerInfo() { PlayerType = PlayerType.Player };
            ClearPlayerAnswer();
            dropdown.onValueChanged.AddListener(onDropDownValueChanged);
        }

        protected override void Start()
        {
            base.Start();
            // Hidden at start so it only appears after a question is clicked.
            HideDropDown();
        }

        public override void Initialize(GDocument gDoc, int questionCount)
        {
            base.Initialize(gDoc, questionCount);
            // Questions must exist before UpdateUI reads m_questionInfo to place the texts and
            // spans.
            InitializeQuestions();
            UpdateUI();
            // FollowObject offsets computed in ShowDropdown are relative to this text transform.
            m_dropdownFollow.follow = tmpText.transform;
        }

        void InitializeQuestions()
        {
            List<GOption> options = m_doc.options;

            options = options.Shuffle();
            // At least one question and never more than there are options.
            m_questionCount = Mathf.Clamp(m_questionCount, 1, options.Count);

            if (options.Count > m_questionCount)
            {
                options.RemoveRange(m_questionCount - 1, options.Count - m_questionCount);
            }
            m_questionInfo = new List<CTQuestionInfo>();
            // Walks every document option, not just the shuffled subset; options in the subset
            // become questions and the rest stay fixed text.
            for (int i = 0; i < m_doc.options.Count; i++)
            {
                GOption option = m_doc.options[i];
                CTQuestionInfo qInfo = new CTQuestionInfo()
                {
                    MinWordID = -1,
                    MaxWordID = -1,
                    PlayerType = PlayerType.None,
                    selectedOpt = 0
                };

                if (options.Contains(option))
                {
                    // The correct text, texts[0], goes at a random index from 1 up, between
                    // shuffled alternatives. For texts [c, a, b], answerIndex is 1 or 2; if the
                    // shuffle gives [b, a] and answerIndex is 2, options become [b, a, c].
                    // selectedOpt starts at 0, so the text shown first is never the correct one.
                    qInfo.answerIndex = UnityEngine.Random.Range(1, option.texts.Count);
                    qInfo.isQuestion = true;
                    qInfo.options = option.texts.GetRange(1, option.texts.Count - 1);
                    qInfo.options = qInfo.options.Shuffle();
                    qInfo.options.Insert(qInfo.answerIndex, option.texts[0]);
                }
                else
                {
                    // A non-question has a single option, its original text, at index 0.
                    qInfo.answerIndex = 0;
                    qInfo.isQuestion = false;
                    List<string> originalOnly = new List<string>();
                    originalOnly.Add(option.texts[0]);
                    qInfo.options = originalOnly;
                }
                m_questionInfo.Add(qInfo);
            }
        }

        void OnTextClicked(TextInfo info)
        {
            // A click while the dropdown is open only cancels it; HideDropDown clears the flag
            // first, so Update submits nothing.
            if (dropdown.gameObject.activeInHierarchy)
            {
                HideDropDown();
                ClearPlayerAnswer();
                return;
            }

            // Finds the question whose word span contains the clicked word; -1 when the click is
            // outside every span.
            int qID = m_questionInfo.FindIndex(x => info.wordIndex >= x.MinWordID && info.wordIndex <= x.MaxWordID);
            if (qID >= 0 && m_questionInfo[qID].isQuestion)
            {
                CTQuestionInfo qInfo = m_questionInfo[qID];
                // Already answered: Answer returns Unknown for this temporary answer, and the
                // result is still passed to the score.
                if (qInfo.PlayerType != PlayerType.None)
                {
                    CTAnswerInfo tempAnswer = new CTAnswerInfo
                    {
                        PlayerType = PlayerType.Player,
                        OptionIndex = 0,
                        WordIndex = info.wordIndex,
                        ClickPosition = info.clickPosition
                    };
                    AnswerFeedback feedback = Answer(tempAnswer);
                    m_battleManager.RegisterScore(feedback, info.clickPosition);
                }
                else
                {
                    // Remembered so Update can submit this question and place score effects at the
                    // click once the dropdown closes.
                    m_playerAnswer.ClickPosition = info.clickPosition;
                    m_playerAnswer.WordIndex = info.wordIndex;
                    ShowDropdown(info, qID);
                }
            }
            else
            {
                // feedback for clicking non options
                CTAnswerInfo tempAnswer = new CTAnswerInfo
                {
                    PlayerType = PlayerType.Player,
                    OptionIndex = 0,
                    WordIndex = info.wordIndex,
                    ClickPosition = info.clickPosition
                };
                // Answer finds no question or a non-question here and returns the missed penalty.
                AnswerFeedback feedback = Answer(tempAnswer);
                m_battleManager.RegisterScore(feedback, info.clickPosition);
            }
        }

        /// <summary>
        /// Places the dropdown over the middle of the clicked question's text on the clicked line,
        /// pushes it back inside the canvas if it would stick out, then fills and opens it.
        /// </summary>
        void ShowDropdown(TextInfo clickInfo, int questionID)
        {
            CTQuestionInfo qInfo = m_questionInfo[questionID];
            // Starting at the infinities lets the first Min and Max take the first character's
            // values.
            Vector2 pos = Vector2.positiveInfinity;
            Vector2 pos2 = Vector2.negativeInfinity;
            TMP_WordInfo info = tmpText.textInfo.wordInfo[clickInfo.wordIndex];
            // A negative character index falls back to the word's first character, which fixes the
            // line to use.
            TMP_CharacterInfo cInfo = tmpText.textInfo.characterInfo[clickInfo.characterIndex >= 0 ? clickInfo.characterIndex : info.firstCharacterIndex];

            // Set pos y
            pos.y = tmpText.textInfo.lineInfo[cInfo.lineNumber].descender;
            // The y range runs from the clicked line's descender to its ascender, so the midpoint
            // is the line's vertical centre.
            pos2.y = tmpText.textInfo.lineInfo[cInfo.lineNumber].ascender;

            // Set pos x
            for (int i = qInfo.MinWordID; i <= qInfo.MaxWordID; i++)
            {
                TMP_WordInfo info_ = tmpText.textInfo.wordInfo[i];

                for (int j = info_.firstCharacterIndex; j <= info_.lastCharacterIndex; j++)
                {
                    TMP_CharacterInfo cInfo_ = tmpText.textInfo.characterInfo[j];
                    // Only characters on the clicked line count, so a span that wraps onto two
                    // lines is centred on the part that was clicked.
                    if (cInfo_.lineNumber == cInfo.lineNumber)
                    {
                        pos.x = Mathf.Min(pos.x, cInfo_.bottomLeft.x);
                        pos2.x = Mathf.Max(pos2.x, cInfo_.topRight.x);
                    }
                }
            }
            float width = dropdown.SetWidth(m_questionInfo[questionID].SelectedOption, m_questionInfo[questionID].options.ToArray());
            // SetWidth returns the width in the dropdown's local units; this converts it to world
            // units the same way m_canvasWorldWidth is measured.
            float x = m_dropdownFollow.RectTransform.TransformPoint(new Vector3(width, 0, 0)).x - m_dropdownFollow.RectTransform.position.x;
            // Centre of the span box, still in the text's local space.
            m_dropdownFollow.offset = (pos + pos2) * 0.5f;
            m_dropdownFollow.offset.x += M_DropdownOffsetX;

            //World Position;
            m_dropdownFollow.offset = tmpText.rectTransform.TransformPoint(m_dropdownFollow.offset);
            // Stored relative to the text's world position because FollowObject places the
            // dropdown at the followed transform plus this offset.
            m_dropdownFollow.offset -= tmpText.transform.position;

            float posX = tmpText.transform.position.x + m_dropdownFollow.offset.x;
            float min = posX - x * 0.5f;
            float max = posX + x * 0.5f;

            float CanvasPosX1 = m_canvasRect.position.x - (m_canvasWorldWidth * 0.5f);
            float CanvasPosX2 = m_canvasRect.position.x + (m_canvasWorldWidth * 0.5f);

            // Canvas centred at 0 with width 10 has edges -5 and 5; a dropdown centred at 4.5 and
            // 2 wide ends at 5.5, so the offset moves left by 0.5. Only one side is corrected.
            if (min < CanvasPosX1)
            {
                m_dropdownFollow.offset.x += CanvasPosX1 - min;
            }
            else if (max > CanvasPosX2)
            {
                m_dropdownFollow.offset.x -= max - CanvasPosX2;
            }

            // Applies the new offset before the dropdown is shown.
            m_dropdownFollow.UpdatePosition();

            dropdown.ClearOptions();
            dropdown.AddOptions(m_questionInfo[questionID].options);
            // Shows the question's current selection, index 0 while it is unanswered.
            dropdown.value = m_questionInfo[questionID].selectedOpt;
            dropdown.RefreshShownValue();
            dropdown.gameObject.SetActive(true);
            dropdown.Show();
            m_dropdownActivate = true;
            // Closing without a pick submits option 0.
            m_playerAnswer.OptionIndex = 0;
        }

        void HideDropDown()
        {
            dropdown.Hide();
            dropdown.gameObject.SetActive(false);
            // Clearing the flag here keeps Update from treating this close as a submission.
            m_dropdownActivate = false;
        }

        void onDropDownValueChanged(int value)
        {
            // Looks the question up again from the stored word; with no matching span the pending
            // option falls back to 0.
            int questionID = m_questionInfo.FindIndex(x => m_playerAnswer.WordIndex >= x.MinWordID && m_playerAnswer.WordIndex <= x.MaxWordID);
            if (questionID >= 0 && questionID < m_questionInfo.Count)
                m_playerAnswer.OptionIndex = value;
            else
                m_playerAnswer.OptionIndex = 0;
        }

        /// <summary>
        /// Rebuilds the displayed text. Each "[i]" placeholder is replaced by question i's selected
        /// option, and the question's word span is recorded. Spans for later placeholders are
        /// measured in text where earlier ones are already filled.
        /// </summary>
        void UpdateUI()
        {
            string msg = m_doc.cleanedMessage;

            for (int i = 0; i < m_doc.options.Count; i++)
            {
                string key = String.Format("[{0}]", i);
                List<string> list = TextUtility.GetWords(msg);
                CTQuestionInfo qInfo = m_questionInfo[i];
                string value = qInfo.options[qInfo.selectedOpt];
                // -1 if the placeholder is not among the words.
                qInfo.MinWordID = list.FindIndex(x => x == key);
                // If "[i]" is the second word and the selected text has two words, MinWordID is 1
                // and MaxWordID is 2.
                qInfo.MaxWordID = qInfo.MinWordID + TextUtility.GetWords(value).Count - 1;
                m_questionInfo[i] = qInfo;
                // The replacement comes after the span is computed, so the next placeholder's
                // index reflects this one's word count.
                msg = msg.Replace(key, value);
            }
            tmpText.text = msg;

            // Progress counts questions answered by either side.
            UpdateObjective(m_questionInfo.FindAll(x => x.PlayerType != PlayerType.None).Count);
        }

        /// <summary>
        /// Redraws all highlights from scratch: player or enemy colour for a correct lock-in, the
        /// wrong highlight for an incorrect one.
        /// </summary>
        void RefreshHighlights()
        {
            playerHighlight.ClearHighlights();
            enemyHighlight.ClearHighlights();
            wrongHighlight.ClearHighlights();
            foreach (var qInfo in m_questionInfo)
            {
                if (qInfo.PlayerType == PlayerType.Player)
                {
                    if (qInfo.selectedOpt == qInfo.answerIndex)
                        playerHighlight.HighlightWords(qInfo.MinWordID, qInfo.MaxWordID);
                    else
                        wrongHighlight.HighlightWords(qInfo.MinWordID, qInfo.MaxWordID);
                }
                else if (qInfo.PlayerType == PlayerType.Enemy)
                {
                    if (qInfo.selectedOpt == qInfo.answerIndex)
                        enemyHighlight.HighlightWords(qInfo.MinWordID, qInfo.MaxWordID);
                    else
                        wrongHighlight.HighlightWords(qInfo.MinWordID, qInfo.MaxWordID);
                }
            }
        }

        /// <summary>
        /// Lists questions no side has answered, leaving out the one the player has open; a cleared
        /// answer's word index of -1 excludes nothing.
        /// </summary>
        public override List<IQuestionInfo> GetUnansweredQuestions()
        {
            List<IQuestionInfo> questions = new List<IQuestionInfo>();
            foreach (CTQuestionInfo qInfo in m_questionInfo)
            {
                //check if player hover on the question
                bool isSelected = m_playerAnswer.WordIndex >= qInfo.MinWordID && m_playerAnswer.WordIndex <= qInfo.MaxWordID;
                // If unanswered and not hover
                if (qInfo.PlayerType == PlayerType.None && !isSelected)
                    questions.Add(qInfo);
            }
            return questions;
        }
        /// <summary>
        /// Includes the non-question entries too, one per document option.
        /// </summary>
        public override List<IQuestionInfo> GetAllQuestions()
        {
            List<IQuestionInfo> questions = new List<IQuestionInfo>();
            foreach (CTQuestionInfo qInfo in m_questionInfo)
            {
                questions.Add(qInfo);
            }
            return questions;
        }

        /// <summary>
        /// Keeps the dropdown caption and items at the same size as the document text.
        /// </summary>
        public override void SetFontSize(float fontSize)
        {
            base.SetFontSize(fontSize);
            dropdown.captionText.fontSize = fontSize;
            dropdown.itemText.fontSize = fontSize;
        }

        public override AnswerFeedback Answer(IAnswerInfo answerInfo)
        {
            try
            {
                // A failed cast throws, is caught below, and yields Unknown.
                CTAnswerInfo aInfo = (CTAnswerInfo)answerInfo;
                int questionID = m_questionInfo.FindIndex(x => aInfo.WordIndex >= x.MinWordID && aInfo.WordIndex <= x.MaxWordID);
                // A click outside every span, or on fixed text, is a miss; only the player loses
                // the combo and hears the drain sound.
                if (questionID < 0 || !m_questionInfo[questionID].isQuestion)
                {
                    if (aInfo.PlayerType == PlayerType.Player)
                    {
                        m_battleManager.ComboManager.ResetCombo();
                        if (drainStaSound != null) drainStaSound.Play();
                    }

                    return new AnswerFeedback()
                    {
                        caller = aInfo.PlayerType,
                        feedbackCode = AnswerFeedback.MISSING_CODE,
                        score = BattleSettings.Instance.missedPenalty
                    };
                }

                CTQuestionInfo qInfo = m_questionInfo[questionID];

                // Already answered options can't be answered again
                if (qInfo.PlayerType != PlayerType.None)
                    return AnswerFeedback.Unknown;

                // Correctness uses the raw option index, before the clamp below.
                bool isAnswerCorrect = qInfo.answerIndex == aInfo.OptionIndex;
                // Taken before UpdateUI replaces the text, so it uses the layout the player
                // clicked.
                Vector3 FXPosition = GetWordPositionOfPlayerCanvas(tmpText, aInfo.WordIndex);

                // Changing question characteristic
                qInfo.selectedOpt = Mathf.Clamp(aInfo.OptionIndex, 0, qInfo.options.Count - 1);
                if (aInfo.PlayerType == PlayerType.Player)
                {
                    if (isAnswerCorrect)
                    {
                        m_battleManager.ComboManager.DoCombo();
                        m_playerCanvas.SpawnFX(FXPosition, CanvasPlayer.FXType.Correct);
                        if (correctSound != null) correctSound.Play();
                    }
                    else
                    {
                        m_battleManager.ComboManager.ResetCombo();
                        if (wrongSound != null) wrongSound.Play();
                    }
                }
                // Setting the side locks the question; it is written back before UpdateUI, which
                // reads the list to redraw the chosen text.
                qInfo.PlayerType = aInfo.PlayerType;
                m_questionInfo[questionID] = qInfo;
                UpdateUI();
                // Delayed by one fixed timestep, so highlighting runs on a later frame than the
                // text change made by UpdateUI.
                Invoke("RefreshHighlights", Time.fixedDeltaTime);

                // A wrong answer scores the negative of the correct score.
                return isAnswerCorrect ? new AnswerFeedback()
                {
                    caller = aInfo.PlayerType,
                    feedbackCode = AnswerFeedback.CORRECT_CODE,
                    score = BattleSettings.Instance.correctScore
                } : new AnswerFeedback()
                {
                    caller = aInfo.PlayerType,
                    feedbackCode = AnswerFeedback.WRONG_CODE,
                    score = -BattleSettings.Instance.correctScore,
                };
            }
            catch { }

            return AnswerFeedback.Unknown;
        }

        void ClearPlayerAnswer()
        {
            m_playerAnswer.OptionIndex = -1;
            m_playerAnswer.WordIndex = -1;
        }

        /// <summary>
        /// Detects that the dropdown was closed by something other than HideDropDown and submits
        /// the pending answer once: the flag is cleared first, then the answer is scored and
        /// cleared.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (m_dropdownActivate && !dropdown.gameObject.activeInHierarchy)
            {
                m_dropdownActivate = false;
                AnswerFeedback feedback = Answer(m_playerAnswer);
                m_battleManager.RegisterScore(feedback, m_playerAnswer.ClickPosition);
                ClearPlayerAnswer();
            }
        }
    }
}
