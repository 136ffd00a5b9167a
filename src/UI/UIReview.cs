/*
 * Post-stage review screen that shows read-only copies of the played documents one at a time.
 * Initialize destroys earlier copies and instantiates one review prefab per FTW or CT document,
 * chosen by document type and UI type. It wires each copy's briefing and report buttons and picks
 * which briefing to show. Next and previous wrap around the list, and SelectReview activates only
 * the copy at the given index. The briefing and feedback panels are never open together, and
 * Update keeps the content pinned to the gameplay canvas's document anchor.
 */
using System.Collections.Generic;
using Grammarian.Gameplay;
using TMPro;
using UnityEngine;

namespace Grammarian.UI
{
    public class UIReview : MonoBehaviour
    {
        [Header("Assets")] public UIReviewDocumentFTW normalFTWPrefab;
        public UIReviewDocumentFTW storyFTWPrefab;
        public UIReviewDocumentFTW consequentialFTWPrefab;
        public UIReviewDocumentCT normalCTPrefab;
        public UIReviewDocumentCT storyCTPrefab;
        public UIReviewDocumentCT consequentialCTPrefab;

        [Header("Parameters")] public int selectedIndex = 0;

        [Header("Components")] public UIBriefing briefingUI;
        public UIDim reviewDim;
        public UIDim briefingDim;
        public UIUserFeedback feedbackUI;
        public TMP_Text indexText;
        public RectTransform topUI;

        public Transform contentParent;
        /// <summary>
        /// Review copies in document order. The list is null until the first Initialize, and
        /// SelectReview then does nothing.
        /// </summary>
        private List<UIReviewDocument> m_canvases;

        /// <summary>
        /// Document anchor from the gameplay canvas. It stays null when no gameplay canvas is
        /// found, and Update then leaves contentParent where it is.
        /// </summary>
        private Transform m_contentPivot;

        public void Initialize(List<UIDocument> canvasDocuments)
        {
            var gameplayCanvas = FindObjectOfType<CanvasGameplay>();
            if (gameplayCanvas != null)
            {
                m_contentPivot = gameplayCanvas.docUIPos;
                contentParent.position = m_contentPivot.position;
            }

            // Copies from a previous Initialize are destroyed before the list is rebuilt, so
            // repeated calls don't pile up copies.
            if (m_canvases != null)
            {
                for (var i = m_canvases.Count - 1; i >= 0; i--)
                {
                    Destroy(m_canvases[i].gameObject);
                }
            }

            m_canvases = new List<UIReviewDocument>();
            foreach (var doc in canvasDocuments)
            {
                // Captured once here so the report button's closure holds this document's strings.
                var docType = doc.Document.documentType.ToString();
                var briefId = doc.Document.briefingID;
                var docId = doc.Document.documentID;

                // Documents that are neither FTW nor CT get no review copy.
                if (doc is UIDocumentFTW)
                {
                    var docFTW = doc.GetComponent<UIDocumentFTW>();
                    var ftwCopy = Instantiate(GetDocumentPrefab(doc.Document.documentType, doc.uiType));
                    var ftw = ftwCopy.GetComponent<UIReviewDocumentFTW>();
                    // The copy is given the normal FTW prefab's lossyScale whichever variant was
                    // instantiated. RefreshSize applies it as world scale.
                    ftw.Initialize(docFTW, this, normalFTWPrefab.transform.lossyScale);
                    ftw.transform.SetParent(contentParent);
                    ftw.transform.localPosition = Vector3.zero;
                    ftw.transform.rotation = Quaternion.identity;

                    ftw.briefingButton.onClick.AddListener(() =>
                    {
                        ShowBriefing(ftw.Document.briefingID);
                    });

                    ftw.reportButton.onClick.AddListener(() =>
                    {
                        OpenFeedback(docType, briefId, docId);
                    });

                    m_canvases.Add(ftw);
                }
                else if (doc is UIDocumentCT)
                {
                    var ctCopy = Instantiate(GetDocumentPrefab(doc.Document.documentType, doc.uiType));
                    var docCT = doc.GetComponent<UIDocumentCT>();
                    var ct = ctCopy.GetComponent<UIReviewDocumentCT>();
                    ct.Initialize(docCT, this, normalCTPrefab.transform.lossyScale);
                    ct.transform.SetParent(contentParent);
                    ct.transform.localPosition = Vector3.zero;
                    ct.transform.rotation = Quaternion.identity;

                    ct.briefingButton.onClick.AddListener(() =>
                    {
                        ShowBriefing(ct.Document.briefingID);
                    });

                    ct.reportButton.onClick.AddListener(() =>
                    {
                        OpenFeedback(docType, briefId, docId);
                    });

                    m_canvases.Add(ct);
                }
            }

            // The briefing shown is the later of this stage and the save's unlocked brief, by
            // StageInfo index. For example, stage index 6 against unlocked index 5 shows this
            // stage, while 3 against 5 shows the unlocked brief, and so does a tie.
            var storyMailIndex = StageInfo.Instance.GetIndex(gameplayCanvas.stageID);
            var unlockedMailIndex = StageInfo.Instance.GetIndex(SavegameManager.Instance.data.unlockedBrief);
            var newBriefId = storyMailIndex > unlockedMailIndex
                ? gameplayCanvas.stageID
                : SavegameManager.Instance.data.unlockedBrief;
            briefingUI.Initialize(newBriefId);

            // Starts at the first copy but shows none (-1) until Show selects the stored index.
            selectedIndex = 0;
            SelectReview(-1);
        }

        /// <summary>
        /// Any type other than CT gets an FTW prefab, and an unlisted UIType falls back to the
        /// normal prefabs.
        /// </summary>
        private UIReviewDocument GetDocumentPrefab(DocumentType documentType,
            UIDocument.UIType uiType)
        {
            switch (uiType)
            {
                case UIDocument.UIType.Normal:
                    return documentType == DocumentType.CT ? normalCTPrefab : normalFTWPrefab;
                case UIDocument.UIType.Story:
                    return documentType == DocumentType.CT ? storyCTPrefab : storyFTWPrefab;
                case UIDocument.UIType.Consequential:
                    return documentType == DocumentType.CT ? consequentialCTPrefab : consequentialFTWPrefab;
            }

            return documentType == DocumentType.CT ? normalCTPrefab : normalFTWPrefab;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            SelectReview(selectedIndex);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            SelectReview(-1);
        }

        public void NextReview()
        {
            // Wraps around: from the last copy (index 4 of 5) it goes back to 0.
            selectedIndex = selectedIndex >= m_canvases.Count - 1 ? 0 : selectedIndex + 1;
            SelectReview(selectedIndex);
        }

        public void PreviousReview()
        {
            // Wraps from 0 to the last index.
            selectedIndex = selectedIndex <= 0 ? m_canvases.Count - 1 : selectedIndex - 1;
            SelectReview(selectedIndex);
        }

        /// <summary>
        /// Copies are activated before the text is written because each copy's OnEnable points
        /// indexText at that copy's own label. The label then shows index + 1 over the count, so
        /// index 2 of 5 reads "3/5" and -1 reads "0/5".
        /// </summary>
        private void SelectReview(int index)
        {
            if (m_canvases == null)
                return;

            for (var i = 0; i < m_canvases.Count; i++)
            {
                m_canvases[i].gameObject.SetActive(i == index);
            }

            var newIndex = index > 0 || index < m_canvases.Count ? index + 1 : 0;

            indexText.text = $"{newIndex}/{m_canvases.Count}";
        }

        /// <summary>
        /// Ignored while the feedback panel is open. Otherwise the review dim is swapped for the
        /// briefing dim, and CloseBriefing swaps them back.
        /// </summary>
        public void ShowBriefing(string id)
        {
            if (feedbackUI.gameObject.activeInHierarchy)
                return;

            briefingDim.gameObject.SetActive(true);
            reviewDim.gameObject.SetActive(false);
            briefingUI.Show(id);
        }

        public void CloseBriefing()
        {
            briefingUI.Close();
            briefingDim.gameObject.SetActive(false);
            reviewDim.gameObject.SetActive(true);
        }

        /// <summary>
        /// Ignored while the briefing panel is open, which keeps the two panels from overlapping.
        /// </summary>
        private void OpenFeedback(string docType, string briefId, string docId)
        {
            if (briefingUI.gameObject.activeInHierarchy)
                return;
            feedbackUI.OpenGrammarFeedback(docType, briefId, docId);
        }

        /// <summary>
        /// Follows the anchor every frame so the copies move with the gameplay canvas's document
        /// position.
        /// </summary>
        private void Update()
        {
            if (m_contentPivot != null)
            {
                contentParent.position = m_contentPivot.position;
            }
        }
    }
}
