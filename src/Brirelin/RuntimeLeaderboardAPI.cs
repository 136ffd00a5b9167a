/*
 * Posts the player's scores to the leaderboard and looks up the results. PostLeaderboard starts
 * one post coroutine at a time, guarded by m_isProcessing. The parsed ranks stay in the handler,
 * and GetRankData searches them. IsError is true until a post returns the OK code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Grammarian.UI;

namespace Grammarian.Brirelin
{
    public class RuntimeLeaderboardAPI : MonoBehaviour
    {
        [SerializeField] private string m_leaderboardURI;

        private RuntimeLeaderboardHandler m_handler = new RuntimeLeaderboardHandler();
        private bool m_isProcessing;
        private Coroutine m_coroutine;

        public List<LeaderboardUtils.LeaderboardData> LeaderboardData { get { return m_handler.Result; } }
        public bool IsProcessing { get { return m_isProcessing; } }
        public bool IsError { get { return m_handler == null || m_handler.ResponseCode != BrirelinAPI.OK_RESPONSE_CODE; } }

        public void PostLeaderboard(List<UIDocument> uiDocuments)
        {
            if (m_isProcessing)
            {
                Debug.Log("there is another process running");
                return;
            }

            // Set here as well as in the coroutine, so a second call in the same frame is rejected
            // before the coroutine first runs.
            m_isProcessing = true;
            StartCoroutine(IE_Leaderboard(uiDocuments));
        }

        private IEnumerator IE_Leaderboard(List<UIDocument> uiDocuments)
        {
            m_isProcessing = true;
            yield return null;
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }

            // The flag clears once the handler finishes, whatever the response code was.
            yield return m_coroutine = StartCoroutine(m_handler.IE_Post(uiDocuments, m_leaderboardURI));
            m_isProcessing = false;
        }

        /// <summary>
        /// Returns null when no entry has that type and id, or when the search throws; the result
        /// is nullable because LeaderboardData is a struct.
        /// </summary>
        public LeaderboardUtils.LeaderboardData? GetRankData(DocumentType documentType, string documentID)
        {
            try
            {
                int index = m_handler.Result.FindIndex(x => x.documentType == documentType && x.documentID == documentID);
                if(index >= 0)
                {
                    return m_handler.Result[index];
                }
                return null;
            }
            catch
            {

            }

            return null;
        }
    }
}
