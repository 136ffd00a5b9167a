/*
 * Widens a TMP dropdown to fit its widest text. It measures the caption and every option with
 * FontAssets at the matching font sizes, then adds a fixed allowance for the arrow. The height is
 * left as it is.
 */
using UnityEngine;
using TMPro;

namespace Grammarian.UI
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class DropdownCT : MonoBehaviour
    {
        public FontAssets assets;

        private const float  M_DropdownArrowWidth = 100;

        private TMP_Dropdown m_dropdown;
        private RectTransform m_rect;

        public float SetWidth(string caption, string[] options)
        {
            // The components are fetched on the first call, so SetWidth works whenever it is first
            // used.
            if (m_dropdown == null)
            {
                m_dropdown = GetComponent<TMP_Dropdown>();
                m_rect     = GetComponent<RectTransform>();
            }

            float captionWidth = assets.GetWidth(caption, m_dropdown.captionText.fontSize);

            float itemwidth = 0;
            foreach (string option in options)
            {
                float t = assets.GetWidth(option, m_dropdown.itemText.fontSize);
                itemwidth = Mathf.Max(itemwidth, t);
            }

            // For example, a caption 180 wide and a widest option of 240 give 240 + 100 = 340.
            // With no options, the caption alone sets the width.
            float width = Mathf.Max(captionWidth, itemwidth);
            width += M_DropdownArrowWidth;

            m_rect.sizeDelta = new Vector2(width, m_rect.sizeDelta.y);
            return width;
        }
    }
}
