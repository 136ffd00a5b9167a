/*
 * Review copy of an FTW document. Like the CT copy, it mirrors the source's texts, avatar and
 * question info. It puts answered questions in the right highlight and unanswered ones in the
 * wrong highlight, and it has no click handling.
 */
using System.Collections.Generic;
using Grammarian.Document;
using UnityEngine;

namespace Grammarian.UI
{
    public class UIReviewDocumentFTW : UIReviewDocument
    {
        private List<UIDocumentFTW.QuestionInfo> m_questionInfo;

        public void Initialize(UIDocumentFTW canvasFTW, UIReview reviewUI, Vector3 lossyScale)
        {
            Initialize(reviewUI, lossyScale);

            Document = canvasFTW.Document;
            tmpText.text = canvasFTW.tmpText.text;
            objectiveText.text = canvasFTW.objectiveText.text;
            subjectText.text = canvasFTW.subjectText.text;
            fromText.text = canvasFTW.fromText.text;
            toText.text = canvasFTW.toText.text;

            avatar.gender = canvasFTW.avatar.gender;
            avatar.nameSeed = canvasFTW.avatar.nameSeed;
            avatar.GenerateAvatar();

            m_questionInfo = canvasFTW.GetQuestionInfo();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Delayed by one fixedDeltaTime, as in the CT copy.
            Invoke(nameof(RefreshHighligts), Time.fixedDeltaTime);
        }

        /// <summary>
        /// Every entry is highlighted, with isAnswered alone choosing the layer; both layers are
        /// cleared first so repeated enables don't stack.
        /// </summary>
        private void RefreshHighligts()
        {
            rightHighlight.ClearHighlights();
            wrongHighlight.ClearHighlights();

            foreach (var info in m_questionInfo)
            {
                if (info.isAnswered)
                {
                    rightHighlight.HighlightWords(info.minWordID, info.maxWordID);
                }
                else
                {
                    wrongHighlight.HighlightWords(info.minWordID, info.maxWordID);
                }
            }
        }
    }
}
