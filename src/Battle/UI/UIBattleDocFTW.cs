/*
 * Runs a click-to-find battle document. Each option placeholder is filled with its first text, and
 * that text's word span becomes a target that either side claims by clicking inside it. Initialize
 * builds the text and the spans together. Clicks go straight to Answer, which scores a first claim
 * as correct, a click outside every span as missed, and a click on a claimed span as Unknown. The
 * question-list overrides report spans by claim state.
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
    public class UIBattleDocFTW : UIBattleDocument
    {
        [Header("Sounds")]
        public AudioReferer correctSound;
        public AudioReferer wrongSound;
        public AudioReferer wornoutSound;
        public AudioReferer drainStaSound;

        List<FTWQuestionInfo> m_questionInfo;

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

        /// <summary>
        /// Fills the placeholders in order and records each span in text where earlier placeholders
        /// are already replaced. If "[i]" is the third word and its text has two words, the span is
        /// words 2 to 3.
        /// </summary>
        void InitializeQuestions()
        {
            string msg = m_doc.cleanedMessage;
            m_questionInfo = new List<FTWQuestionInfo>();
            List<GOption> options = m_doc.options;
            // At least one question and never more than there are options.
            m_questionCount = Mathf.Clamp(m_questionCount, 1, options.Count);

            for (int i = 0; i < m_doc.options.Count; i++)
            {
                string key = String.Format("[{0}]", i);
                List<string> list = TextUtility.GetWords(msg);

                GOption option = m_doc.options[i];
                string value = option.texts[0];

                if (options.Contains(option))
                {
                    int minWordID = list.FindIndex(x => x == key);
                    int maxWordID = minWordID + TextUtility.GetWords(value).Count - 1;
                    m_questionInfo.Add(new FTWQuestionInfo()
                    {
                        MinWordID = minWordID,
                        MaxWordID = maxWordID,
                        PlayerType = PlayerType.None
                    });
                }
                // Replaced after the span is found so later placeholders are indexed in the filled
                // text.
                msg = msg.Replace(key, value);
            }
            tmpText.text = msg;
        }

        /// <summary>
        /// Every click is submitted immediately as the player's claim on the clicked word.
        /// </summary>
        void OnTextClicked(TextInfo info)
        {
            AnswerFeedback feedback = Answer(new FTWAnswerInfo()
            {
                PlayerType = PlayerType.Player,
                WordIndex = info.wordIndex
            });
            m_battleManager.RegisterScore(feedback, info.clickPosition);
        }

        public override AnswerFeedback Answer(IAnswerInfo answerInfo)
        {
            try
            {
                FTWAnswerInfo aInfo = (FTWAnswerInfo)answerInfo;
                // Claims are drawn in the claiming side's colour.
                HighlightManager highlightManager = (aInfo.PlayerType == PlayerType.Enemy) ? enemyHighlight : playerHighlight;
                Vector3 FXPosition = GetWordPositionOfPlayerCanvas(tmpText, aInfo.WordIndex);
                int qID = m_questionInfo.FindIndex(x => aInfo.WordIndex >= x.MinWordID && aInfo.WordIndex <= x.MaxWordID);

                if (qID >= 0)
                {
                    // A span claimed by either side can't be claimed again.
                    if (m_questionInfo[qID].PlayerType != PlayerType.None)
                        return AnswerFeedback.Unknown;

                    highlightManager.HighlightWords(m_questionInfo[qID].MinWordID, m_questionInfo[qID].MaxWordID);
                    FTWQuestionInfo qInfo = m_questionInfo[qID];
                    if (qInfo.PlayerType == PlayerType.None && aInfo.PlayerType == PlayerType.Player)
                    {
                        // Only the player's claim raises the combo, spawns the effect and plays
                        // the sound.
                        m_battleManager.ComboManager.DoCombo();
                        m_playerCanvas.SpawnFX(FXPosition, CanvasPlayer.FXType.Correct);
                        if (correctSound != null) correctSound.Play();
                    }
                    qInfo.PlayerType = aInfo.PlayerType;
                    m_questionInfo[qID] = qInfo;

                    // Progress counts spans claimed by either side.
                    UpdateObjective(m_questionInfo.FindAll(x => x.PlayerType != PlayerType.None).Count);

                    return new AnswerFeedback()
                    {
                        caller = aInfo.PlayerType,
                        feedbackCode = AnswerFeedback.CORRECT_CODE,
                        score = BattleSettings.Instance.correctScore
                    };
                }
                else
                {
                    // Only the player loses the combo and hears the drain sound on a miss.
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
            }
            catch { }

            // Reached when the cast or a lookup throws.
            return AnswerFeedback.Unknown;
        }

        //for enemy
        public override List<IQuestionInfo> GetUnansweredQuestions()
        {
            List<IQuestionInfo> questions = new List<IQuestionInfo>();
            foreach (FTWQuestionInfo qInfo in m_questionInfo)
            {
                // Spans not yet claimed by either side.
                if (qInfo.PlayerType == PlayerType.None)
                    questions.Add(qInfo);
            }
            return questions;
        }

        //for enemy
        public override List<IQuestionInfo> GetAllQuestions()
        {
            List<IQuestionInfo> questions = new List<IQuestionInfo>();
            foreach (FTWQuestionInfo qInfo in m_questionInfo)
            {
                questions.Add(qInfo);
            }
            return questions;
        }
    }
}
