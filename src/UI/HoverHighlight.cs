/*
 * Keeps a single-word highlight under the pointer. InteractableText hover events redraw it only
 * when the hovered word index changes, and an exit event or a disabled text clears it and resets
 * the remembered index to -1.
 */
using UnityEngine;

namespace Grammarian.UI
{
    public class HoverHighlight : MonoBehaviour
    {
        public InteractableText targetText;
        public HighlightManager hoverHighlight;

        /// <summary>
        /// -1 means no word, so the first hover always draws.
        /// </summary>
        private int m_hoveredWord = -1;

        void Start()
        {
            targetText.onHover.AddListener(OnTextHover);
            targetText.onExit.AddListener(OnTextExit);
        }

        void OnDestroy()
        {
            // Exceptions while unsubscribing are ignored so destruction goes on.
            try
            {
                targetText.onHover.RemoveListener(OnTextHover);
                targetText.onExit.RemoveListener(OnTextExit);
            }
            catch { }
        }

        private void OnTextHover(TextInfo textInfo)
        {
            if (m_hoveredWord != textInfo.wordIndex)
            {
                hoverHighlight.ClearHighlights();
                hoverHighlight.HighlightWord(textInfo.wordIndex);
                m_hoveredWord = textInfo.wordIndex;
            }
        }

        private void OnTextExit(TextInfo textInfo)
        {
            ClearHighlight();
        }

        private void ClearHighlight()
        {
            hoverHighlight.ClearHighlights();
            m_hoveredWord = -1;
        }

        void Update()
        {
            // Covers the case where the text is disabled while hovered and therefore sends no exit
            // event.
            if (!targetText.enabled && m_hoveredWord >= 0) ClearHighlight();
        }
    }
}
