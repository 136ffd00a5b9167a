/*
 * Append-only text log shown in a ScrollRect: each Log adds one line and scrolls to the bottom,
 * and Clear empties it.
 */
using Grammarian;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI.Cheat
{
    [RequireComponent(typeof(ScrollRect))]
    public class UILog : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text m_text;

        [SerializeField]
        private bool m_autoClearOnEnable;

        private ScrollRect m_scrollRect;

        private void Awake()
        {
            Initialize();
        }

        private void OnEnable()
        {
            Initialize();
            // When set, re-enabling the panel starts with an empty log.
            if (m_autoClearOnEnable)
            {
                Clear();
            }
        }

        private void Initialize()
        {
            m_scrollRect = GetComponent<ScrollRect>();
        }

        public void Log(string message)
        {
            m_text.text += string.Format("{0}\n", message);
            ScrollDown();
        }

        public void Clear()
        {
            m_text.text = "";
            ScrollDown();
        }

        private void ScrollDown()
        {
            if (m_scrollRect != null)
            {
                // A vertical scrollbar value of 0 is the bottom of the content, so the newest line
                // stays visible.
                m_scrollRect.verticalScrollbar.value = 0f;
            }
        }
    }
}
