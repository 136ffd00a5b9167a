/*
 * Converts between the leaderboard service's JSON and per-document results. For a post, each
 * UIDocument's report becomes a Score with level "<type>_<id>" and the percent answered correctly.
 * These scores are wrapped with an app id, a new session id and the device id. For a reply, each
 * Rank's "rank/total" string becomes a rank, a player count and the percent of players ranked
 * below, and its level is split back into type and id. The overload that also takes the documents
 * replaces that percent when at most one player is ranked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Grammarian.UI;

namespace Grammarian.Brirelin
{
    public class LeaderboardUtils
    {
        /// <summary>
        /// Request body; levelScore gets one entry per document, in the order the documents are
        /// given.
        /// </summary>
        [Serializable]
        public struct PostData
        {
            public string appId;
            public string sessionId;
            public string userUniqueId;
            public List<Score> levelScore;
        }

        /// <summary>
        /// Reply body; each Rank is keyed by the same "&lt;type&gt;_&lt;id&gt;" level strings sent
        /// in PostData.
        /// </summary>
        [Serializable]
        public struct ResponseData
        {
            public string appId;
            public string sessionId;
            public string userUniqueId;
            public List<Rank> rank;
        }

        [Serializable]
        public struct LevelScore
        {
            public DocumentType documentType;
            public string documentID;
            public float score;
        }

        /// <summary>
        /// Parsed result for one document; percentage is the share of players ranked below this
        /// one, rounded to two decimals and held in 0–100.
        /// </summary>
        [Serializable]
        public struct LeaderboardData
        {
            public DocumentType documentType;
            public string documentID;
            public int rank;
            public int totalPlayers;
            public float percentage;
        }

        /// <summary>
        /// rank holds text such as "3/10", meaning third of ten players.
        /// </summary>
        [Serializable]
        public struct Rank
        {
            public string level;
            public string rank;
        }

        [Serializable]
        public struct Score
        {
            public string level;
            public int score;
        }

        public static List<LeaderboardData> GetLeaderboardData(string jsonSource, List<UIDocument> uiDocuments)
        {
            List<LeaderboardData> list = GetLeaderboardData(jsonSource);
            for (int i = 0; i < list.Count; i++)
            {
                LeaderboardData data = list[i];
                // With one player, the ratio (total-rank)/total is 0 (1 of 1 gives 0). So the
                // percentage becomes 100 if the player got any answer right in the matching
                // document, and 0 otherwise, including when no document matches.
                if (data.totalPlayers <= 1)
                {
                    // search index first
                    int index = uiDocuments.FindIndex(x => x.Document.documentType == data.documentType && x.Document.documentID == data.documentID);
                    if (index >= 0 && HasCorrectAnswer(uiDocuments[index]))
                    {
                        data.percentage = 100;
                    }
                    else
                    {
                        data.percentage = 0;
                    }
                }
                // LeaderboardData is a struct, so the changed copy must be written back into the
                // list.
                list[i] = data;
            }

            return list;
        }

        private static bool HasCorrectAnswer(UIDocument uiDocument)
        {
            // A single correct answer in the report is enough to count.
            return uiDocument.GenerateReport().correct > 0;
        }

        public static List<LeaderboardData> GetLeaderboardData(string jsonSource)
        {
            List<LeaderboardData> data = new List<LeaderboardData>();

            ResponseData responseData = JsonUtility.FromJson<ResponseData>(jsonSource);
            // Entries whose strings fail to parse are still added, carrying the fallback values
            // from ParseRank and ParseDocumentInfo.
            foreach (Rank rank in responseData.rank)
            {
                DocumentType docType = DocumentType.CT;
                string docID = "";
                int _rank = 0;
                int totalPlayers = 0;
                float percentage = 0f;
                ParseRank(rank.rank, out _rank, out totalPlayers, out percentage);
                ParseDocumentInfo(rank.level, out docType, out docID);

                data.Add(new LeaderboardData
                {
                    documentType = docType,
                    documentID = docID,
                    rank = _rank,
                    totalPlayers = totalPlayers,
                    percentage = percentage
                });
            }

            return data;
        }

        public static string GetJSONParameter(List<UIDocument> uiDocuments)
        {
            PostData postData = GetPostData(uiDocuments);
            return JsonUtility.ToJson(postData, true);
        }

        private static PostData GetPostData(List<UIDocument> uiDocuments)
        {
            PostData postData = new PostData
            {
                appId = GetAppID(),
                sessionId = GetSessionID(),
                userUniqueId = GetUserUniqueID(),
                levelScore = new List<Score>()
            };

            foreach (UIDocument uiDocument in uiDocuments)
            {
                UIDocument.ReportInfo report = uiDocument.GenerateReport();
                // The score is truncated to a whole percent; for example, 7 correct of 9 gives
                // (int)77.77 = 77.
                postData.levelScore.Add(new Score
                {
                    level = GetLeaderboardID(uiDocument.Document.documentType, uiDocument.Document.documentID),
                    score = (int)(100f * report.correct / report.totalQuestion)
                });
            }

            return postData;
        }

        private static bool ParseRank(string stringRank, out int rank, out int totalPlayers, out float percentage)
        {
            try
            {
                // Example "3/10": rank 3, totalPlayers 10, percentage 100*(10-3)/10 = 70. A rank
                // above the total would come out negative, and the clamp raises it to 0.
                string[] splitRank = stringRank.Split('/');
                rank = Convert.ToInt32(splitRank[0]);
                totalPlayers = Convert.ToInt32(splitRank[1]);
                if (totalPlayers <= 0)
                {
                    percentage = 0;
                }
                else
                {
                    percentage = 100f * (totalPlayers - rank) / totalPlayers;
                    percentage = (float)Math.Round(percentage, 2);
                }
                percentage = Mathf.Clamp(percentage, 0f, 100f);
                return true;
            }
            catch
            {
            }

            // Any parse failure (no slash, a non-numeric part, a null string) lands here as rank 1
            // of 1 with 0 percent. The document-aware overload then recomputes that percent from
            // the player's answers.
            rank = 1;
            totalPlayers = 1;
            percentage = 0;
            return false;
        }

        private static string GetAppID()
        {
            // The app id is the platform name and the application version joined by an underscore.
            return string.Format("{0}_{1}", Application.platform, Application.version);
        }

        private static string GetSessionID()
        {
            // A new GUID is made on every call, so each submission carries its own session id.
            return Guid.NewGuid().ToString();
        }

        private static string GetUserUniqueID()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        public static string GetLeaderboardID(DocumentType documentType, string documentID)
        {
            // This is the inverse of ParseDocumentInfo, which keeps only the segment after the
            // first underscore, so an id containing '_' comes back shortened.
            return string.Format("{0}_{1}", documentType.ToString(), documentID);
        }

        public static bool ParseDocumentInfo(string leaderboardID, out DocumentType documentType, out string documentID)
        {
            try
            {
                string[] splitLeaderboardID = leaderboardID.Split('_');
                // Enum.Parse needs the exact member name, which matches what
                // documentType.ToString() writes in GetLeaderboardID.
                documentType = (DocumentType)Enum.Parse(typeof(DocumentType), splitLeaderboardID[0]);
                documentID = splitLeaderboardID[1];
                return true;
            }
            catch
            {
            }

            // On failure the type is FTW and the id is empty, so such an entry matches no real
            // document.
            documentType = DocumentType.FTW;
            documentID = "";
            return false;
        }
    }
}
