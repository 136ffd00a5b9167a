/*
 * Displays the current battle document as a one-based position over the total, such as 3/10, and
 * reads both values from the BattleManager found in the scene.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TMPro;

using Grammarian.Battle.Gameplay;

namespace Grammarian.Battle.UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class DocumentIndexText : MonoBehaviour
    {
        private BattleManager m_battleManager = null;

        private TMP_Text m_text = null;

        /// <summary>
        /// Repeats the update one frame after startup, once the first frame's Start methods of
        /// other components have run.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            UpdateUI();
        }

        private void OnEnable()
        {
            UpdateUI();
        }

        /// <summary>
        /// Finds and caches the manager and the text on first use, and does nothing while either
        /// one is missing.
        /// </summary>
        public void UpdateUI()
        {
            if (m_battleManager == null)
                m_battleManager = FindObjectOfType<BattleManager>();

            if (m_text == null)
                m_text = GetComponent<TMP_Text>();

            if (m_battleManager == null || m_text == null)
                return;

            m_text.text = GetMessage(m_battleManager.CurrentDocumentIndex + 1,
                m_battleManager.documents.Count);
        }

        private string GetMessage(int docIndex, int totalDocument)
        {
            return $"{docIndex}/{totalDocument}";
        }
    }
}
