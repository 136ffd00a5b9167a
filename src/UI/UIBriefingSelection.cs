/*
 * Moves and resizes a highlight rectangle onto the chosen index entry and shows that entry's
 * caption; UIBriefing calls Select, and Update keeps the highlight on the target every frame as
 * the index scrolls.
 */
#region Namespaces ----------------------------------------------------------


using TMPro;
using UnityEngine;



#endregion ============================================================  ====



namespace Grammarian.UI
{
    // MonoBehaviour Class Definition ------------------------------------------
    public class UIBriefingSelection : MonoBehaviour
    {
        #region Variables ---------------------------------------------------

        public TMP_Text captionText;
        /// <summary>
        /// Own RectTransform, cached by the first Select; the RectTransform property returns null
        /// before then.
        /// </summary>
        private RectTransform m_rectTransform;
        private RectTransform m_target;
        
        //---

        
        #endregion ============================================================

        
        #region Properties
        //___________________________________________________________________________

        public RectTransform RectTransform 
        { 
            get => m_rectTransform; 
        }

        #endregion ============================================================

        
        #region Methods
        //___________________________________________________________________________

        public void Select(RectTransform selectedItem, string caption)
        {
            if(m_rectTransform == null)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }
            m_target = selectedItem;
            captionText.text = caption;
        }

        void Update()
        {
            // Nothing moves until Select has run; a destroyed target compares equal to null in
            // Unity, which stops the tracking.
            if(m_rectTransform != null && m_target != null) 
            {
                m_rectTransform.position = m_target.position;
                // Copying sizeDelta gives the same visible size only when both rects use matching
                // anchors.
                m_rectTransform.sizeDelta = m_target.sizeDelta;
            }
        }



        #endregion ============================================================

    }  // End class -------------------------------------------------------

}  // End namespace ----------------------------------------------------------
