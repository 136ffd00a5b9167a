/*
 * Drives a computer opponent that answers questions on the battle documents by moving an on-screen
 * cursor and submitting answers. Initialize reads the opponent's think-time range and accuracy for
 * the stage's topic. InitializeDocuments copies the documents and precomputes, for each one, the
 * words that lie outside every question. Start waits for that list, then runs the IE_AI loop,
 * which picks a document and an answer, animates the cursor (switching documents through
 * IE_ChangeDocument when needed) and submits through the document and BattleManager. The current
 * tween is shared state, so pausing the component pauses whichever cursor animation is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace Grammarian.Battle.Gameplay
{
    using UI;

    [RequireComponent(typeof(BattleManager))]
    public class AIRuntime : MonoBehaviour
    {
        private BattleManager m_battleManager;
        private List<UIBattleDocument> m_documents;
        /// <summary>
        /// Bounds in seconds for the random think time; Initialize keeps both at or above
        /// Time.fixedDeltaTime and the maximum never below the minimum.
        /// </summary>
        private float m_rateMin;
        private float m_rateMax;
        /// <summary>
        /// Percent chance, 0 to 100, that a picked answer is meant to be right.
        /// </summary>
        private int m_accuracy;
        /// <summary>
        /// Index into m_documents of the document being worked on, set by PickDocument.
        /// </summary>
        private int m_dIndex;
        /// <summary>
        /// Answer built by PickAnswer, then used by the cursor moves and by SubmitAnswer.
        /// </summary>
        private IAnswerInfo m_answer;
        /// <summary>
        /// Tween currently being awaited, kept so OnEnable and OnDisable can resume or pause it.
        /// </summary>
        private Tween m_tween;
        /// <summary>
        /// For each document, the word indices not covered by any question's word range; these are
        /// the wrong picks.
        /// </summary>
        private Dictionary<UIBattleDocument, List<int>> m_wrongWords;
        /// <summary>
        /// Failed answer preparations allowed before the loop ends; m_try counts them over the
        /// whole run and successes never reset it.
        /// </summary>
        private const int M_MAX_TRY = 5;
        private int m_try;

        /// <summary>
        /// Changes only after any document-switch animation has finished.
        /// </summary>
        public int CurrentDocumentIndex { get; private set; }

        private IEnumerator Start()
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            // wait till documents are initialized by its main file
            while (m_documents == null || m_documents.Count <= 0)
                yield return wff;

            // One more frame after the list arrives before touching the cursor and starting the
            // loop.
            yield return wff;

            m_dIndex = 0;
            CurrentDocumentIndex = 0;
            // Only the first document's cursor is shown at start; IE_ChangeDocument swaps
            // visibility later.
            m_documents[m_dIndex].enemyCursor.gameObject.SetActive(true);

            StartCoroutine(IE_AI());
        }

        private void OnEnable()
        {
            m_tween?.Play();
        }

        private void OnDisable()
        {
            m_tween?.Pause();
        }

        public void Initialize(string stageID)
        {
            m_battleManager = GetComponent<BattleManager>();

            try
            {
                string topicID = StageInfo.GetTopicID(stageID);

                // If no entry matches, FindIndex returns -1 and the indexer throws, which lands in
                // the catch and applies the fallback values.
                int aiIndex = BattleSettings.Instance.AI.FindIndex(x => x.topicID == topicID);
                BattleSettings.AIData aiData = BattleSettings.Instance.AI[aiIndex];

                // Example: a refreshRate of (0.5, 0.2) gives a minimum of 0.5 and a maximum of
                // 0.5, because the maximum is raised to the minimum.
                m_rateMin = Mathf.Max(Time.fixedDeltaTime, aiData.refreshRate.x);
                m_rateMax = Mathf.Max(Time.fixedDeltaTime, aiData.refreshRate.y, m_rateMin);
                m_accuracy = Mathf.Clamp(aiData.accuracy, 0, 100);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());

                // Fallback: think time from one physics step up to 10 seconds, and accuracy 0 so
                // answers are meant to be wrong.
                m_rateMin = Time.fixedDeltaTime;
                m_rateMax = 10;
                m_accuracy = 0;
            }

            m_tween = null;
        }

        public void InitializeDocuments(List<UIBattleDocument> documents)
        {
            m_documents = new List<UIBattleDocument>(documents);
            m_wrongWords = new Dictionary<UIBattleDocument, List<int>>();

            foreach(var document in m_documents)
            {
                // A document listed twice is processed only once.
                if (!m_wrongWords.ContainsKey(document))
                {
                    m_wrongWords.Add(document, new List<int>());

                    List<IQuestionInfo> questions = document.GetAllQuestions();
                    List<int> corrects = new List<int>();
                    foreach (var q in questions)
                    {
                        // Every word index from MinWordID to MaxWordID inclusive belongs to a
                        // question.
                        for (int x = q.MinWordID; x <= q.MaxWordID; x++)
                            corrects.Add(x);
                    }

                    // Example: a 6-word document whose only question spans words 2 to 3 gets wrong
                    // words 0, 1, 4 and 5.
                    for (int index = 0; index < document.tmpText.textInfo.wordCount; index++)
                    {
                        if (!corrects.Contains(index))
                            m_wrongWords[document].Add(index);
                    }
                }
            }
        }

        private bool PrepareAnswer()
        {
            // Short-circuits, so no answer is built when no document has unanswered questions.
            return PickDocument() && PickAnswer();
        }

        /// <summary>
        /// The first document with unanswered questions is always taken, and each later one
        /// replaces it with a 50% chance. With three eligible documents the last wins half the time
        /// and the other two a quarter each. Returns false and leaves m_dIndex unchanged when none
        /// has questions left.
        /// </summary>
        private bool PickDocument()
        {
            int documentIndex = -1;
            for (int index = 0; index < m_documents.Count; index++)
            {
                List<IQuestionInfo> questions = m_documents[index].GetUnansweredQuestions();
                if (questions != null && questions.Count > 0)
                {
                    bool pickThis = Random.Range(0, 100) < 50;

                    if (documentIndex < 0 || pickThis)
                        documentIndex = index;
                }
            }

            if (documentIndex >= 0 && documentIndex < m_documents.Count)
            {
                m_dIndex = documentIndex;
                return true;
            }

            return false;
        }

        private bool PickAnswer()
        {
            List<IQuestionInfo> questionInfos = m_documents[m_dIndex].GetUnansweredQuestions();
            if (m_dIndex >= 0 && questionInfos != null && questionInfos.Count > 0)
            {
                if(m_documents[m_dIndex].Document.documentType == DocumentType.CT)
                {
                    CTAnswerInfo answer = new CTAnswerInfo 
                    { 
                        PlayerType = PlayerType.Enemy
                    };

                    CTQuestionInfo cTQuestion = (CTQuestionInfo)questionInfos[Random.Range(0, questionInfos.Count)];

                    // PickWordIndex with 100 always returns MinWordID, since Random.Range(0, 100)
                    // is always below 100, so this branch gives the right word and option.
                    if (Random.Range(0, 100) < m_accuracy)
                    {
                        answer.WordIndex = PickWordIndex(cTQuestion, 100);
                        answer.OptionIndex = cTQuestion.answerIndex;
                    }
                    else
                    {
                        // A miss is a wrong word with option 0 about two times in three, otherwise
                        // the right word with a random wrong option.
                        if (Random.Range(0, 100) < 66)
                        {
                            answer.WordIndex = PickWordIndex(cTQuestion, 0);
                            answer.OptionIndex = 0;
                        }
                        else
                        {
                            answer.WordIndex = PickWordIndex(cTQuestion, 100);
                            answer.OptionIndex = cTQuestion.GetRandomWrongIndex();
                        }
                    }

                    m_answer = answer;

                    return true;
                }
                else
                {
                    FTWAnswerInfo ftwAnswerInfo = new FTWAnswerInfo
                    {
                        PlayerType = PlayerType.Enemy
                    };

                    FTWQuestionInfo ftwQuestion = (FTWQuestionInfo)questionInfos[Random.Range(0, questionInfos.Count)];
                    // An FTW answer carries only a word, so accuracy applies directly to whether
                    // it is the question's first word.
                    ftwAnswerInfo.WordIndex = PickWordIndex(ftwQuestion, m_accuracy);

                    m_answer = ftwAnswerInfo;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns MinWordID with an accuracy-percent chance, otherwise a random entry from the
        /// current document's wrong-word list. On an empty list, Random.Range(0, 0) gives 0, the
        /// indexer throws and -1 is returned.
        /// </summary>
        private int PickWordIndex(IQuestionInfo questionInfo, float accuracy)
        {
            try
            {
                if (Random.Range(0, 100) < accuracy)
                    return questionInfo.MinWordID;
                else
                {
                    List<int> wrongs = m_wrongWords[m_documents[m_dIndex]];
                    return wrongs[Random.Range(0, wrongs.Count)];
                }
            }
            catch
            {

            }

            return -1;
        }

        private float GetThinkingRate()
        {
            // Float overload, so any value between the bounds, both included.
            return Random.Range(m_rateMin, m_rateMax);
        }

        private int GetNearestWordIndex(TMP_Text text, int wordIndex)
        {
            try
            {
                List<TMP_WordInfo> wordInfo = new List<TMP_WordInfo>(text.textInfo.wordInfo);
                int currentLine = text.textInfo.characterInfo[text.textInfo.wordInfo[wordIndex].firstCharacterIndex].lineNumber;
                int targetLine = currentLine;
                if (Random.Range(0, 100) < 50)
                {
                    targetLine = Mathf.Clamp(targetLine + Random.Range(-1, 2), 0, text.textInfo.lineCount - 1);
                }

                TMP_LineInfo targetLineInfo = text.textInfo.lineInfo[targetLine];

                int targetIndex = wordInfo.FindIndex(x => text.textInfo.characterInfo[x.firstCharacterIndex].lineNumber == targetLine);

                // The int overload excludes the upper bound, so the result stays among that line's
                // words.
                return Random.Range(targetIndex, targetIndex + targetLineInfo.wordCount);
            }
            catch
            {

            }

            return wordIndex;
        }

        /// <summary>
        /// Midpoint of the first character's bottom-left and the last character's top-right, in the
        /// text's local space; positive infinity when the index is invalid.
        /// </summary>
        private Vector2 GetWordPosition(TMP_TextInfo textInfo, int wordIndex)
        {
            try
            {
                TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];
                Vector2 firstCharPos = textInfo.characterInfo[wordInfo.firstCharacterIndex].bottomLeft;
                Vector2 lastCharPos = textInfo.characterInfo[wordInfo.lastCharacterIndex].topRight;

                return (firstCharPos + lastCharPos) * 0.5f;
            }
            catch
            {

            }

            return Vector2.positiveInfinity;
        }

        /// <summary>
        /// Successful rounds never count toward M_MAX_TRY; only failed preparations end the loop.
        /// </summary>
        private IEnumerator IE_AI()
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();
            WaitForSeconds inbetweenDelay = new WaitForSeconds(1f);

            m_try = 0;
            while(m_try < M_MAX_TRY)
            {
                // Disabling the component does not stop a running coroutine, so the loop idles
                // here one frame at a time until re-enabled.
                if (!enabled)
                {
                    yield return wff;
                    continue;
                }

                // Recorded before PrepareAnswer can change m_dIndex, to detect a document switch.
                int prevIndex = m_dIndex;
                bool prepared = PrepareAnswer();

                if (prepared)
                {
                    // if previous index is diff; change documents
                    if (prevIndex != m_dIndex && prevIndex >= 0)
                        yield return StartCoroutine(IE_ChangeDocument(prevIndex, m_dIndex));

                    // pick a nearby word before moving
                    var doc = m_documents[m_dIndex];
                    int nearWord = GetNearestWordIndex(doc.tmpText, m_answer.WordIndex);

                    CurrentDocumentIndex = m_dIndex;

                    // First move goes to the decoy over a random think time; the second lands on
                    // the answer word with PointWord's default timing.
                    m_tween = doc.enemyCursor.PointWord(nearWord, GetThinkingRate(), null);
                    yield return m_tween.WaitForCompletion();

                    // move to the correct answer
                    m_tween = doc.enemyCursor.PointWord(m_answer.WordIndex);
                    yield return m_tween.WaitForCompletion();

                    // submit the answer
                    SubmitAnswer();

                    // One second between a submission and the next round.
                    yield return inbetweenDelay;
                }
                else
                {
                    // Nothing to answer right now; count the failure and wait a think time before
                    // trying again.
                    m_try++;
                    yield return new WaitForSeconds(GetThinkingRate());
                }


            }
        }

        /// <summary>
        /// Moving to a higher index, the new cursor is placed at its left border while the old one
        /// slides to its right border over one second; a lower index mirrors this. Visibility is
        /// swapped only after the slide ends.
        /// </summary>
        private IEnumerator IE_ChangeDocument(int prevIndex, int currentIndex)
        {
            // get previous and current document
            var doc = m_documents[currentIndex];
            var prevDoc = m_documents[prevIndex];

            if (currentIndex > prevIndex)
            {
                // goes to left if from prev doc to current doc
                doc.enemyCursor.GoToLeftBorder();
                m_tween = prevDoc.enemyCursor.GoToRightBorder(1f);
                yield return m_tween.WaitForCompletion();
            }
            else
            {
                doc.enemyCursor.GoToRightBorder();
                m_tween = prevDoc.enemyCursor.GoToLeftBorder(1f);
                yield return m_tween.WaitForCompletion();
            }

            doc.enemyCursor.gameObject.SetActive(true);
            prevDoc.enemyCursor.gameObject.SetActive(false);

            yield return null;
        }

        /// <summary>
        /// The document's feedback for the answer goes to BattleManager for scoring; any exception
        /// yields false.
        /// </summary>
        private bool SubmitAnswer()
        {
            try
            {
                AnswerFeedback res = m_documents[m_dIndex].Answer(m_answer);
                m_battleManager.RegisterScore(res, null);
                return true;
            }
            catch
            { }

            return false;
        }
    }
}
