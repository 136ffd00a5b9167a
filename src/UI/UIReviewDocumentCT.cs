/*
 * Review copy of a CT document. It copies the source's texts, avatar settings and question info,
 * then highlights each question's word range in the right or wrong layer by whether the selected
 * option matches the answer. Clicking the words of a wrongly answered question shows a tooltip
 * with the correct option at the click position, through the player canvas.
 */
using System.Collections.Generic;
using Grammarian.Document;
using UnityEngine;

namespace Grammarian.UI
{
    public class UIReviewDocumentCT : UIReviewDocument
    {
        private CanvasPlayer m_playerCanvas;
        private List<UIDocumentCT.QuestionInfo> m_questionInfo;

        public void Initialize(UIDocumentCT canvasCT, UIReview reviewUI, Vector3 lossyScale)
        {
            Initialize(reviewUI, lossyScale);

            Document = canvasCT.Document;
            tmpText.text = canvasCT.tmpText.text;
            objectiveText.text = canvasCT.objectiveText.text;
            subjectText.text = canvasCT.subjectText.text;
            fromText.text = canvasCT.fromText.text;
            toText.text = canvasCT.toText.text;

            avatar.gender = canvasCT.avatar.gender;
            avatar.nameSeed = canvasCT.avatar.nameSeed;
            avatar.GenerateAvatar();

            tmpText.GetComponent<InteractableText>().onClick.AddListener(OnTextClicked);
            m_playerCanvas = PersistentObject<CanvasPlayer>.GetActiveObject();
            m_questionInfo = canvasCT.GetQuestionInfo();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Highlights are rebuilt one fixedDeltaTime after enabling rather than at once, for
            // example 0.02 seconds later at Unity's default physics step.
            Invoke(nameof(RefreshHighligts), Time.fixedDeltaTime);
        }

        /// <summary>
        /// Clears both layers first so repeated enables don't stack highlights. Entries whose
        /// isQuestion is false get no highlight.
        /// </summary>
        private void RefreshHighligts()
        {
            rightHighlight.ClearHighlights();
            wrongHighlight.ClearHighlights();

            foreach (var info in m_questionInfo)
            {
                if (!info.isQuestion)
                    continue;
                var isCorrect = info.selectedOpt == info.answerID;
                if (isCorrect)
                {
                    rightHighlight.HighlightWords(info.minWordID, info.maxWordID);
                }
                else
                {
                    wrongHighlight.HighlightWords(info.minWordID, info.maxWordID);
                }
            }
        }

        /// <summary>
        /// Finds the first entry whose word range, inclusive at both ends, contains the clicked
        /// word; a click on word 7 matches a range of 5 to 8. Correct answers and clicks outside
        /// every range show nothing.
        /// </summary>
        private void OnTextClicked(TextInfo info)
        {
            var questionInfoIndex = m_questionInfo.FindIndex(x =>
                info.wordIndex >= x.minWordID && info.wordIndex <= x.maxWordID);
            if (questionInfoIndex >= 0)
            {
                var questionInfo = m_questionInfo[questionInfoIndex];
                if (questionInfo.selectedOpt != questionInfo.answerID)
                {
                    // answerID is used directly as an index into options.
                    var answer = questionInfo.options[questionInfo.answerID];
                    m_playerCanvas.ShowReviewTooltip(m_playerCanvas.GetWorldPosition(info.clickPosition), answer);
                }
            }
        }
    }
}
