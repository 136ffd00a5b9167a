/*
 * Runs a find-the-word document. Every option marker in the cleaned message is replaced with that
 * option's first text, and each replaced span becomes a target the player must click.
 * InitializeQuestions sets the shown text and records each target's word range once, so later
 * clicks are matched against the same indices. A click on a target marks it answered and
 * highlights it, while a click elsewhere breaks the combo; each accepted click costs stamina. The
 * report and the hint search count answered targets against m_questionCount.
 */
using System.Collections.Generic;
using UnityEngine;

using TMPro;

using Grammarian.Document;
using Grammarian.Gameplay;

namespace Grammarian.UI
{
    public class UIDocumentFTW : UIDocument
    {
        [Header("Sounds")]
        public AudioReferer correctSound;
        public AudioReferer wrongSound;
        public AudioReferer wornoutSound;
        public AudioReferer drainStaSound;

        /// <summary>
        /// One entry per target, holding its word range in the shown text and whether it has been
        /// clicked.
        /// </summary>
        public struct QuestionInfo
        {
            public int minWordID;
            public int maxWordID;
            public bool isAnswered;
        }

        private List<QuestionInfo> m_questionInfo;

        protected override void Awake()
        {
            base.Awake();

            m_interactableText.onClick.AddListener(OnTextClicked);
        }

        public override void Initialize(GDocument gDoc, int questionCount)
        {
            base.Initialize(gDoc, questionCount);

            InitializeQuestions();
        }

        private void InitializeQuestions()
        {
            FindObjectOfType<CanvasGameplay>().GetLevelIntID();
            string message = m_doc.cleanedMessage;

            m_questionInfo = new List<QuestionInfo>();

            // allowedOptions is m_doc.options itself, so every option becomes a target.
            List<GOption> allowedOptions = m_doc.options;
            // The player must find between one and all of the options.
            m_questionCount = Mathf.Clamp(m_questionCount, 1, allowedOptions.Count);
            for (int i = 0; i < m_doc.options.Count; i++)
            {
                string marker = string.Format("[{0}]", i);

                // Word indices are counted in the partly replaced message, so they include earlier
                // options' substitutions.
                List<string> words = TextUtility.GetWords(message);
                var currOption = m_doc.options[i];
                string newString = currOption.texts[0];

                if (allowedOptions.Contains(currOption))
                {
                    int minID = words.FindIndex(x => (x == marker));
                    int maxID = minID + TextUtility.GetWords(newString).Count - 1;

                    m_questionInfo.Add(new QuestionInfo()
                    {
                        minWordID = minID,
                        maxWordID = maxID,
                        isAnswered = false
                    });
                }

                message = message.Replace(marker, newString);
            }

            // The text is set only here, so the recorded ranges stay valid for the rest of the
            // document.
            tmpText.text = message;
        }

        private void OnTextClicked(TextInfo info)
        {
            // Clicks count only in UI mode.
            if (mode != Mode.UI) { return; }

            Vector3 clickWorldPosition = m_playerCanvas.GetWorldPosition(info.clickPosition);
            if (m_playerManager.stamina <= 0)
            {
                m_playerCanvas.ShowGameplayTooltip(clickWorldPosition, CanvasPlayer.GameplayTooltipType.WornOut);
                wornoutSound?.Play();
                return;
            }

            int foundID = m_questionInfo.FindIndex(x => (info.wordIndex >= x.minWordID && info.wordIndex <= x.maxWordID));
            if (foundID >= 0)
            {
                // Highlighted at once, since the text and its word indices do not change.
                highlightManager.HighlightWords(m_questionInfo[foundID].minWordID, m_questionInfo[foundID].maxWordID);

                // Only the first click on a target adds to the combo; repeat clicks still cost
                // stamina.
                var f = m_questionInfo[foundID];

                // Add combo
                if (!f.isAnswered)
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

                f.isAnswered = true;
                m_questionInfo[foundID] = f;

                UpdateObjective(m_questionInfo.FindAll(x => x.isAnswered).Count);
            }
            else
            {
                // A miss breaks the combo, and DoBruteAnswer decides whether mood is also lost.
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

            ReducePlayerStaminaOnAnswering();
        }

        public override ReportInfo GenerateReport()
        {
            // Answered targets beyond m_questionCount do not raise the score: 7 found of 5
            // required gives 5 correct and 0 missed. Wrong is always 0.
            int correct = Mathf.Min(m_questionCount, m_questionInfo.FindAll(x => x.isAnswered).Count);
            return new ReportInfo()
            {
                totalQuestion = m_questionCount,
                correct = correct,
                missed = m_questionCount - correct,
                wrong = 0
            };
        }

        public List<QuestionInfo> GetQuestionInfo()
        {
            return new List<QuestionInfo>(m_questionInfo);
        }

        /// <summary>
        /// While fewer than m_questionCount targets are answered, returns the first unanswered
        /// target; otherwise returns MinMax.Null.
        /// </summary>
        public override MinMax FindUnansweredWordIndex()
        {
            if (m_questionInfo.FindAll(x => x.isAnswered).Count < m_questionCount)
            {
                int foundID = m_questionInfo.FindIndex(x => x.isAnswered == false);
                if (foundID >= 0)
                {
                    return new MinMax() { min = m_questionInfo[foundID].minWordID, max = m_questionInfo[foundID].maxWordID };
                }
            }

            return MinMax.Null;
        }
    }
}
