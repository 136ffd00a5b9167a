/*
 * Base for a read-only review copy of a played document. Initialize, called by the subclasses,
 * stores the review screen, the target world scale and the current screen size, wires prev/next to
 * the review screen, and applies the font size from TextSettings. While enabled, the copy owns the
 * review screen's index label. It reapplies its scale whenever the screen size changes.
 */
using Grammarian.Document;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIReviewDocument : MonoBehaviour
    {
        [Header("Components")] public HighlightManager rightHighlight;
        public HighlightManager wrongHighlight;
        public AvaTest avatar;
        public TMP_Text tmpText;
        public TMP_Text objectiveText;
        public TMP_Text subjectText;
        public TMP_Text fromText;
        public TMP_Text toText;
        public TMP_Text indexText;
        public Button briefingButton;
        public Button reportButton;
        public Button prevButton;
        public Button nextButton;
        public ScrollRect scrollRect;

        [Header("Parameters")] public UIDocument.UIType uiType;
        public GDocument Document { get; protected set; }

        protected InteractableText m_interactableText;

        private UIReview m_reviewUI;
        private Vector3 m_lossyScale;
        private Vector2 m_screenSize;

        /// <summary>
        /// Prev and next buttons call straight back into the review screen, so navigation from any
        /// copy moves the shared selection.
        /// </summary>
        protected void Initialize(UIReview reviewUI, Vector3 lossyScale)
        {
            m_interactableText = tmpText.GetComponent<InteractableText>();
            m_lossyScale = lossyScale;
            m_screenSize = new Vector2(Screen.width, Screen.height);
            m_reviewUI = reviewUI;
            prevButton.onClick.AddListener(reviewUI.PreviousReview);
            nextButton.onClick.AddListener(reviewUI.NextReview);
            RefreshSize();
            SetFontSize(TextSettings.Instance.GetFontSize(TextSettings.Instance.data.mode));
        }

        /// <summary>
        /// Points the review screen's indexText at this copy's label, so SelectReview writes into
        /// whichever copy is active.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (m_reviewUI != null)
            {
                m_reviewUI.indexText = indexText;
            }

            RefreshSize();
        }

        protected virtual void OnDisable()
        {
        }

        private void Update()
        {
            // Compares against the size cached at the last refresh, so a resize reapplies the
            // scale once and then caches the new size.
            if (Screen.width != m_screenSize.x || Screen.height != m_screenSize.y)
            {
                RefreshSize();
                m_screenSize = new Vector2(Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// Briefly unparenting makes localScale equal world scale. SetParent then keeps that world
        /// scale by default, so the copy ends up at m_lossyScale in world space whatever its
        /// parent's scale.
        /// </summary>
        public void RefreshSize()
        {
            var parent = transform.parent;
            transform.SetParent(null);
            transform.localScale = m_lossyScale;
            transform.SetParent(parent);
        }

        public void SetFontSize(float fontSize)
        {
            tmpText.fontSize = fontSize;
        }
    }
}
