/*
 * Extends TMP_Dropdown so the control and its option list resize to fit their text, and the opened
 * list draws at a chosen sorting order. Awake records the default height and font size of the
 * caption and the item template. SetWidth scales heights by the current font sizes, sizes the list
 * content from the option count and layout spacing, and sets the width to the widest text plus an
 * arrow allowance. While the list is open, LateUpdate keeps its content as tall as the list
 * itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class DropdownCT2 : TMP_Dropdown
    {
        public FontAssets        assets;
        public RectTransform     itemTemplate;
        public int               targetSortingOrder;

        private const float M_DropdownArrowWidth = 115f;

        private RectTransform m_rect;

        private bool     m_isShown;
        private ScrollRect m_dropdownList;
        private RectTransform m_dropdownListRect;

        private struct DefSize
        {
            public float height;
            public float fontSize;
        }

        private DefSize m_captionDefSize;
        private DefSize m_optionDefSize;

        protected override void Awake()
        {
            base.Awake();
            m_isShown         = false;
            m_dropdownList    = null;
            // These baselines are taken once, so later font size changes in SetWidth scale from
            // the sizes set in the prefab.
            m_captionDefSize  = new DefSize()
            {
                height   = GetComponent<RectTransform>().sizeDelta.y,
                fontSize = captionText.fontSize
            };
            m_optionDefSize = new DefSize()
            {
                height   = itemTemplate.sizeDelta.y,
                fontSize = itemText.fontSize
            };
            
        }

        public float SetWidth(string caption, string[] options)
        {
            if (m_rect == null)
            {
                m_rect = GetComponent<RectTransform>();
            }
            //Calculate width and height value
            float captionWidth      = assets.GetWidth(caption, captionText.fontSize);
            float captionHeight     = GetHeight(captionText.fontSize, m_captionDefSize);
            float optionHeight      = GetHeight(itemText.fontSize, m_optionDefSize);
            float optionMaxWidth =  0;

            //Max width of option
            foreach (string option in options)
            {
                float t = assets.GetWidth(option, itemText.fontSize);
                optionMaxWidth = Mathf.Max(optionMaxWidth, t);
            }

            //Set Item height
            itemTemplate.sizeDelta = new Vector2(itemTemplate.sizeDelta.x, optionHeight);

            //Set Template and Content height
            RectTransform itemContainer = template.GetComponent<ScrollRect>().content;
            var layoutGroup             = itemContainer.GetComponent<VerticalLayoutGroup>();
            // Spacing is counted once more than the number of options. For example, 3 options 40
            // high with spacing 5 give 120 + 4 × 5 = 140.
            float contentHeight  = optionHeight * options.Length + (options.Length + 1) * layoutGroup.spacing;
            itemContainer.sizeDelta = new Vector2(itemContainer.sizeDelta.x, contentHeight);
            // The template is given the same height, so the list created from it opens at the
            // content's full height.
            template.sizeDelta      = new Vector2(template.sizeDelta.x, contentHeight);

            //Set Dropdown width
            float buttonWidth = Mathf.Max(captionWidth, optionMaxWidth);
            // The arrow allowance here is 115, not the 100 used by DropdownCT.
            buttonWidth      += M_DropdownArrowWidth;

            //Set Dropdown Rect
            m_rect.sizeDelta = new Vector2(buttonWidth, captionHeight);
            return buttonWidth;
        }

        protected override GameObject CreateDropdownList(GameObject template)
        {
            GameObject go = base.CreateDropdownList(template);
            m_isShown     = true;
            m_dropdownList = go.GetComponent<ScrollRect>();
            m_dropdownListRect = go.GetComponent<RectTransform>();
            // The created list needs its own Canvas, and targetSortingOrder decides what it draws
            // above.
            m_dropdownList.GetComponent<Canvas>().sortingOrder = targetSortingOrder;
            return go;
        }

        private void LateUpdate()
        {
            if (m_isShown)
            {
                if(m_dropdownList == null)
                {
                    // A destroyed list compares equal to null through Unity's object check. In
                    // that case the shown flag is cleared and this dropdown's own GameObject is
                    // deactivated.
                    m_isShown = false;
                    gameObject.SetActive(false);
                    return;
                }
                // The content height follows the list rect each frame the list is open.
                m_dropdownList.content.sizeDelta = new Vector2(m_dropdownList.content.sizeDelta.x, m_dropdownListRect.sizeDelta.y);

            }
        }

        private float GetHeight(float fontSize, DefSize defSize)
        {
            try
            {
                // Heights scale linearly with font size. For example, a default height of 50 at
                // size 20 becomes 75 at size 30.
                return defSize.height * (fontSize / defSize.fontSize);
            }
            catch
            { }

            return GetComponent<RectTransform>().sizeDelta.y;
        }
    }
}
