/*
 * Mirrors a battle document in a second view. Initialize copies the avatar sprites and the header
 * and body texts from a UIBattleDocument; later calls replace texts, highlight word ranges for
 * player and enemy on separate highlight managers, and convert word positions or text bounds into
 * world space.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.Battle.UI
{
    using Grammarian.UI;

    using Gameplay;

    public class UIMirrorDocument : MonoBehaviour
    {
        [SerializeField]
        private HighlightManager m_playerHighlight = null;
        [SerializeField]
        private HighlightManager m_enemyHighlight = null;
        [SerializeField]
        private AvaTest m_avatar = null;
        [SerializeField]
        private TMP_Text m_docText = null;
        [SerializeField]
        private TMP_Text m_objective = null;
        [SerializeField]
        private TMP_Text m_subject = null;
        [SerializeField]
        private TMP_Text m_from = null;
        [SerializeField]
        private TMP_Text m_to = null;
        [SerializeField]
        private ScrollRect m_scroll = null;

        /// <summary>
        /// Copies the current text and sprites once; later changes to the source need
        /// SetDocumentText or SetObjectiveText.
        /// </summary>
        public void Initialize(UIBattleDocument documentUI)
        {
            m_avatar.avaBg.sprite = documentUI.avatar.avaBg.sprite;
            m_avatar.avaPortrait.sprite = documentUI.avatar.avaPortrait.sprite;
            m_docText.text = documentUI.tmpText.text;
            m_objective.text = documentUI.objectiveText.text;
            m_subject.text = documentUI.subjectText.text;
            m_from.text = documentUI.fromText.text;
            m_to.text = documentUI.toText.text;
        }

        public void SetDocumentText(string message)
        {
            m_docText.text = message;
        }

        public void SetObjectiveText(string message)
        {
            m_objective.text = message;
        }

        public void ClearPlayerHL()
        {
            m_playerHighlight.ClearHighlights();
        }

        public void ClearEnemyHL()
        {
            m_enemyHighlight.ClearHighlights();
        }

        public void HLPlayer(int minWord, int maxWord)
        {
            m_playerHighlight.HighlightWords(minWord, maxWord);
        }

        public void HLEnemy(int minWord, int maxWord)
        {
            m_enemyHighlight.HighlightWords(minWord, maxWord);
        }

        /// <summary>
        /// Midpoint of the first character's bottom-left and the last character's top-right, moved
        /// from the text's local space into world space; an invalid index returns this object's
        /// position instead.
        /// </summary>
        public Vector3 GetWordWorldPosition(int wordIndex)
        {
            try
            {
                var word = m_docText.textInfo.wordInfo[wordIndex];
                var firstChar = m_docText.textInfo.characterInfo[word.firstCharacterIndex];
                var lastChar = m_docText.textInfo.characterInfo[word.lastCharacterIndex];
                Vector3 center = (firstChar.bottomLeft + lastChar.topRight) * 0.5f;
                return m_docText.rectTransform.TransformPoint(center);
            }
            catch
            {

            }

            return transform.position;
        }

        /// <summary>
        /// Lower and upper corners of the text rectangle, each transformed into world space.
        /// </summary>
        public void GetWorldBoundary(out Vector3 min, out Vector3 max)
        {
            min = m_docText.rectTransform.TransformPoint(m_docText.rectTransform.rect.min);
            max = m_docText.rectTransform.TransformPoint(m_docText.rectTransform.rect.max);
        }
    }

}
