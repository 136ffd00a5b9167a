/*
 * Shows a score on its own text and, on each update, shows a pop-up text with the change since the
 * previous update, reusing pop-ups where it can.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Grammarian.Battle.UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class UIScoreText : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text m_addScorePrefab = null;

        private float m_score = 0;
        private TMP_Text m_mainScore = null;
        private List<TMP_Text> m_addScores = null;

        private void Awake()
        {
            m_mainScore = GetComponent<TMP_Text>();
        }

        public void UpdateScore(float score)
        {
            // Example: going from 10 to 15 pops "+5", from 15 to 12 pops "-3", and no change pops
            // "0".
            float update = score - m_score;
            m_score = score;
            m_mainScore.text = m_score.ToString();
            
            var addScore = GrabAddedScore();
            addScore.text = update > 0f ? "+" + update.ToString() : update.ToString();
            addScore.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reuses the first pop-up that is inactive in the hierarchy; only when all are active is a
        /// new one created as a child at this object's position.
        /// </summary>
        private TMP_Text GrabAddedScore()
        {
            if (m_addScores == null)
                m_addScores = new List<TMP_Text>();

            var addScore = m_addScores.Find(x => !x.gameObject.activeInHierarchy);
            if(addScore == null)
            {
                addScore = SpawnAddedText();
                m_addScores.Add(addScore);
            }

            return addScore;
        }

        private TMP_Text SpawnAddedText()
        {
            return Instantiate(m_addScorePrefab, transform.position, Quaternion.identity, transform);
        }
    }
}
