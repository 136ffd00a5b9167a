/*
 * Shows a text balloon for a message, ignoring empty messages and calls made while the balloon is
 * already visible.
 */
using UnityEngine;

using TMPro;

namespace Grammarian.Battle.UI
{    
    public class DialogBalloon : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_text = null;

        public void Show(string message)
        {
            if (gameObject.activeInHierarchy || string.IsNullOrEmpty(message))
                return;

            m_text.text = message;
            gameObject.SetActive(true);
        }
    }
}
