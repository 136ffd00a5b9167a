/*
 * Shows how the player's result for the reviewed document ranks, using a RuntimeLeaderboardAPI
 * found on a parent. Each enable shows exactly one of three states (leaderboard, connecting or
 * error) from the API's processing and error flags. When the API is idle, it requests rank data
 * for the document's type and ID and fills the message and bar from the percentage. It refreshes
 * only on enable, so a request still processing then keeps showing the connecting state.
 */
using Grammarian.Brirelin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIReviewLeaderboard : MonoBehaviour
    {
        [SerializeField] private Transform m_leaderboardObj;
        [SerializeField] private Transform m_connectingObj;
        [SerializeField] private Transform m_errorObj;
        [SerializeField] private TMP_Text m_reviewText;
        [SerializeField] private Image m_reviewBar;
        [SerializeField][TextArea] private string m_defaultMessage;
        [SerializeField][TextArea] private string m_topScoreMessage;
        
        private UIReviewDocument m_uiDocument;
        private RuntimeLeaderboardAPI m_leaderboardAPI;

        private void OnEnable()
        {
            Initialize();
            RefreshUI();
        }

        /// <summary>
        /// Each lookup is cached once it succeeds; a missing one is looked up again on the next
        /// enable.
        /// </summary>
        private void Initialize()
        {
            if(m_uiDocument == null)
            {
                m_uiDocument = GetComponentInParent<UIReviewDocument>();
            }
            if (m_leaderboardAPI == null)
            {
                m_leaderboardAPI = GetComponentInParent<RuntimeLeaderboardAPI>();
            }
        }

        private void RefreshUI()
        {
            m_leaderboardObj.gameObject.SetActive(m_leaderboardAPI != null && !m_leaderboardAPI.IsError && !m_leaderboardAPI.IsProcessing);
            m_connectingObj.gameObject.SetActive(m_leaderboardAPI != null && m_leaderboardAPI.IsProcessing);
            m_errorObj.gameObject.SetActive(m_leaderboardAPI == null || (!m_leaderboardAPI.IsProcessing && m_leaderboardAPI.IsError));
            
            if(m_leaderboardAPI == null)
            {
                return;
            }

            // Missing rank data, or any exception from the lookup, switches the view from
            // leaderboard to error.
            try
            {
                if (!m_leaderboardAPI.IsProcessing)
                {
                    var data = m_leaderboardAPI.GetRankData(m_uiDocument.Document.documentType, m_uiDocument.Document.documentID);

                    if (data.HasValue)
                    {
                        UpdateLeaderboardUI(data.Value.percentage);
                    }
                    else
                    {
                        m_leaderboardObj.gameObject.SetActive(false);
                        m_errorObj.gameObject.SetActive(true);
                    }
                }
            }
            catch
            {
                m_leaderboardObj.gameObject.SetActive(false);
                m_errorObj.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The bar fill is the percentage divided by 100, so 42.5 fills it to 0.425.
        /// </summary>
        private void UpdateLeaderboardUI(float score)
        {
            m_reviewText.text = GetMessage(score);
            m_reviewBar.fillAmount = score / 100;
        }

        /// <summary>
        /// A value of 100 or more uses the top score message. Anything else, NaN included, uses the
        /// default message with [score] replaced by the number.
        /// </summary>
        private string GetMessage(float rankPercentage)
        {
            if (!(rankPercentage >= 100))
            {
                return m_defaultMessage.Replace("[score]", rankPercentage.ToString());
            }
            return m_topScoreMessage;
        }
    }  
}
