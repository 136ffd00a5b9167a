/*
 * Posts per-document scores to the leaderboard URI and turns the reply into per-document ranks.
 * IE_Post resets all three results, builds the body through LeaderboardUtils and sends it with an
 * Api-Key header. Only on the OK code does it store the raw text and parsed list. Otherwise Result
 * stays an empty list and RawResult stays null.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Grammarian.UI;

namespace Grammarian.Brirelin
{
    public class RuntimeLeaderboardHandler
    {
        private const string M_API_KEY = "YOUR_API_KEY";

        public string RawResult { get; private set; }
        public List<LeaderboardUtils.LeaderboardData> Result { get; private set; }
        public long ResponseCode { get; private set; }

        /// <summary>
        /// Result starts as an empty list, not null, so callers can search it before any post.
        /// </summary>
        public RuntimeLeaderboardHandler()
        {
            RawResult = "";
            Result = new List<LeaderboardUtils.LeaderboardData>();
            ResponseCode = 0;
        }

        public IEnumerator IE_Post(List<UIDocument> uiDocuments, string leaderboardURI)
        {
            yield return null;
            ResponseCode = 0;
            RawResult = null;
            // A new list rather than Clear, so a list handed out after an earlier post keeps its
            // contents.
            Result = new List<LeaderboardUtils.LeaderboardData>();
            string jsonParameter = LeaderboardUtils.GetJSONParameter(uiDocuments);
            Debug.Log("post leaderboard:\n" + jsonParameter);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonParameter);

            DownloadHandler downloadHandler = new DownloadHandlerBuffer();

            UploadHandler uploadHandler = new UploadHandlerRaw(bytes);
            uploadHandler.contentType = "application/json";

            using (UnityWebRequest www = new UnityWebRequest(leaderboardURI, UnityWebRequest.kHttpVerbPOST, downloadHandler, uploadHandler))
            {
                www.SetRequestHeader("Api-Key", M_API_KEY);
                // Yielding on the send suspends this coroutine until the request completes,
                // without blocking the frame.
                yield return www.SendWebRequest();

                ResponseCode = www.responseCode;

                if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                {
                    RawResult = www.downloadHandler.text;
                    // Passing the documents lets single-player entries get their percentage from
                    // the player's own answers.
                    Result = LeaderboardUtils.GetLeaderboardData(RawResult, uiDocuments);
                }

            }

            Debug.Log("replied leaderboard:\n" + RawResult);
        }
    }
}
