/*
 * Fetches document data from a remote service and stores it as a local JSON file that the game
 * reads back. BrirelinAPI holds static helpers for the local file path, for reading the stored
 * container and for formatting status codes. EditorBrirelinAPI drives the editor flow: Login gets
 * a token and then checks versions, and DownloadDocuments fetches six JSON feeds in order,
 * converts them to one GDocumentContainer and writes it to the download path. A single
 * m_isProcessing flag keeps these calls from overlapping. EditorDownloadHandler blocks until each
 * request ends, while RuntimeDownloadHandler makes the same request as a coroutine.
 */
using Grammarian.Document;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Grammarian.Brirelin
{
    public class BrirelinAPI
    {
        /// <summary>
        /// Inspector-visible state: the version of the stored file, the version reported by the
        /// server, and the current token.
        /// </summary>
        [Serializable]
        public struct Infos
        {
            public float localVersion;
            public float cloudVersion;
            [TextArea]
            public string xAuthToken;
        }
        /// <summary>
        /// The HTTP OK status; every success check in this file compares against it.
        /// </summary>
        public const long OK_RESPONSE_CODE = 200;

        /// <summary>
        /// Starts from an empty container with version 0, so a missing or unreadable file returns
        /// that instead of throwing; the error is only logged. downloadPath is resolved through
        /// GetDownloadPath here.
        /// </summary>
        public static GDocumentContainer GetDocument(string downloadPath)
        {
            GDocumentContainer container = new GDocumentContainer()
            {
                ctDocuments = new System.Collections.Generic.List<GDocument>(),
                ftwDocuments = new System.Collections.Generic.List<GDocument>(),
                version = 0f
            };
            try
            {
                string json = File.ReadAllText(GetDownloadPath(downloadPath));
                container = JsonUtility.FromJson<GDocumentContainer>(json);
            }
            catch (Exception w)
            {
                Debug.Log(w.ToString());
            }
            return container;
        }
        /// <summary>
        /// Creates the parent directory of fullPath when it is missing; returns false when it had
        /// to create it and true when it already existed.
        /// </summary>
        public static bool CheckDirectory(string fullPath)
        {
            string dir = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                return false;
            }
            return true;
        }
        /// <summary>
        /// In the editor, the path is resolved against the working directory; in a build, against
        /// persistentDataPath. A path that is already absolute comes back unchanged, because
        /// Path.Combine keeps a rooted second argument.
        /// </summary>
        public static string GetDownloadPath(string filePath)
        {
            if (Application.isEditor) return Path.Combine(Directory.GetCurrentDirectory(), filePath);
            else return Path.Combine(Application.persistentDataPath, filePath);
        }
        /// <summary>
        /// For example, 200 gives 'status: 200-ok', 401 gives 'status: 401-unauthorized', and 404
        /// gives just 'status: 404'.
        /// </summary>
        public static string GetResponseMessage(long responseCode)
        {
            string message = string.Format("status: {0}", responseCode);
            if (responseCode == OK_RESPONSE_CODE) message += "-ok";
            else if (responseCode == 401) message += "-unauthorized";
            return message;
        }
    }

    /// <summary>
    /// Connection settings read by EditorBrirelinAPI: credentials and loginURI for Login,
    /// versionURI for UpdateVersion, the six document URIs for DownloadDocuments, and downloadPath
    /// for the local file.
    /// </summary>
    public class APIParameters : ScriptableObject
    {
        public string username;
        public string password;
        public string loginURI;
        public string versionURI;
        public string downloadPath;
        public string ftwURI;
        public string ftwStoryURI;
        public string ftwConsequentialURI;
        public string ctURI;
        public string ctStoryURI;
        public string ctConsequentialURI;
    }

    public class EditorDownloadHandler : IDownloadHandler
    {
        public long ResponseCode { get; private set; }
        public string DownloadedText { get; private set; }
        /// <summary>
        /// Blocks the calling thread until the request leaves InProgress. Both results are cleared
        /// first, so after a failed call DownloadedText stays null; it is filled only on a 200. An
        /// exception is logged, and the code reached so far is returned, which is 0 if none was
        /// set.
        /// </summary>
        public long DownloadDocument(string xAuthToken, string downloadURI)
        {
            ResponseCode = 0;
            DownloadedText = null;

            try
            {
                var doHandler = new DownloadHandlerBuffer();
                var uploadHandler = new UploadHandlerRaw(null)
                {
                    contentType = "application/json"
                };
                using (var webRequest = new UnityWebRequest(downloadURI, "GET", doHandler, null))
                {
                    // The token is sent in an X-Authorization header.
                    webRequest.SetRequestHeader("X-Authorization", xAuthToken);
                    webRequest.SendWebRequest();
                    while (webRequest.result == UnityWebRequest.Result.InProgress) ;

                    ResponseCode = webRequest.responseCode;
                    if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                    {
                        DownloadedText = webRequest.downloadHandler.text;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error downloading document");
                Debug.LogError(e.ToString());
            }


            return ResponseCode;
        }
    }
    public class RuntimeDownloadHandler : IDownloadHandler
    {
        public long ResponseCode { get; private set; }
        public string DownloadedText { get; private set; }
        /// <summary>
        /// Coroutine form of the same GET: the caller runs it and reads ResponseCode and
        /// DownloadedText after it ends. It yields one frame before clearing the previous results.
        /// </summary>
        public IEnumerator IE_DownloadDocument(string xAuthToken, string downloadURI)
        {
            yield return null;
            ResponseCode = 0;
            DownloadedText = null;

            var doHandler = new DownloadHandlerBuffer();
            var uploadHandler = new UploadHandlerRaw(null)
            {
                contentType = "application/json"
            };

            Debug.Log("--- Runtime Download Handler Begin ---");
            using (var www = new UnityWebRequest(downloadURI, "GET", doHandler, null))
            {
                www.SetRequestHeader("X-Authorization", xAuthToken);
                yield return www.SendWebRequest();

                ResponseCode = www.responseCode;
                if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                {
                    DownloadedText = www.downloadHandler.text;
                }
            }
            Debug.Log("--- Runtime Download Handler End ---");
        }
    }
    public class EditorBrirelinAPI : ScriptableObject
    {
        [SerializeField] private APIParameters m_parameters;
        [SerializeField] private BrirelinAPI.Infos m_infos;

        private EditorLoginHandler m_loginHandler = new EditorLoginHandler();
        private EditorVersionHandler m_versionHandler = new EditorVersionHandler();
        /// <summary>
        /// Shared guard for Login, UpdateVersion and DownloadDocuments; each refuses to start while
        /// it is set, and each clears it on every return path after setting it.
        /// </summary>
        private bool m_isProcessing = false;

        public bool IsProcessing { get { return m_isProcessing == true; } }
        /// <summary>
        /// Depends on the login handler's token, not on m_infos.xAuthToken.
        /// </summary>
        public bool IsLoggedIn { get { return m_loginHandler != null && !string.IsNullOrEmpty(m_loginHandler.XAuthToken); } }

        /// <summary>
        /// Clears the stored token, logs in, and keeps the new token only on a 200. The flag is
        /// cleared before UpdateVersion, which would otherwise refuse to run. Login returns true
        /// only if the login gave a token and the version fetch returned 200.
        /// </summary>
        public bool Login()
        {
            if (m_isProcessing)
            {
                Debug.Log("Login failed. There is another running process");
                return false;
            }
            m_isProcessing = true;
            m_infos.xAuthToken = "";
            long responseCode = m_loginHandler.Login(m_parameters.username, m_parameters.password, m_parameters.loginURI);
            if (responseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                m_infos.xAuthToken = m_loginHandler.XAuthToken;
            }
            m_isProcessing = false;
            Debug.LogFormat("(login) {0}", BrirelinAPI.GetResponseMessage(responseCode));
            return IsLoggedIn && UpdateVersion();
        }
        /// <summary>
        /// Reads the version of the local file, then asks the server for its version. cloudVersion
        /// is reset to 0 first, so it stays 0 unless the fetch returns 200.
        /// </summary>
        bool UpdateVersion()
        {
            if (m_isProcessing)
            {
                Debug.Log("Version update failed. There is another running process");
                return false;
            }
            if (!IsLoggedIn)
            {
                Debug.Log("Version update failed. User is not logged in");
                return false;
            }
            m_isProcessing = true;
            m_versionHandler.ReadLocalVersion(BrirelinAPI.GetDownloadPath(m_parameters.downloadPath));
            m_infos.localVersion = m_versionHandler.LocalVersion;
            m_infos.cloudVersion = 0f;
            long responseCode = m_versionHandler.FetchCloudVersion(m_loginHandler.XAuthToken, m_parameters.versionURI);
            if (responseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                m_infos.cloudVersion = m_versionHandler.CloudVersion;
            }
            m_isProcessing = false;
            Debug.LogFormat("(get_version) {0}", BrirelinAPI.GetResponseMessage(responseCode));
            return responseCode == BrirelinAPI.OK_RESPONSE_CODE;
        }
        /// <summary>
        /// Fetches all six feeds in a fixed order with one reused handler; the first failure stops
        /// the run with no file written. Once all succeed, each text is parsed into its container
        /// type and merged by DocumentReader with the cloud version. The merged container is
        /// written as indented JSON to the download path, and localVersion is set to the cloud
        /// version.
        /// </summary>
        public bool DownloadDocuments()
        {
            if (m_isProcessing)
            {
                Debug.Log("Version update failed. There is another running process");
                return false;
            }
            if (!IsLoggedIn)
            {
                Debug.Log("Version update failed. User is not logged in");
                return false;
            }
            m_isProcessing = true;
            EditorDownloadHandler downloadHandler = new EditorDownloadHandler();
            string ftw = "", ftwstory = "", ftwcg = ""; ;
            string ct = "", ctstory = "", ctcg = "";
            string downloadPath = BrirelinAPI.GetDownloadPath(m_parameters.downloadPath);
            // Makes sure the parent folder exists before the file is written below.
            BrirelinAPI.CheckDirectory(downloadPath);
            if (!DownloadDocument(m_parameters.ftwURI, downloadHandler, out ftw))
            {
                m_isProcessing = false;
                return false;
            }
            if (!DownloadDocument(m_parameters.ctURI, downloadHandler, out ct))
            {
                m_isProcessing = false;
                return false;
            }
            if (!DownloadDocument(m_parameters.ftwStoryURI, downloadHandler, out ftwstory))
            {
                m_isProcessing = false;
                return false;
            }
            if (!DownloadDocument(m_parameters.ctStoryURI, downloadHandler, out ctstory))
            {
                m_isProcessing = false;
                return false;
            }
            if (!DownloadDocument(m_parameters.ftwConsequentialURI, downloadHandler, out ftwcg))
            {
                m_isProcessing = false;
                return false;
            }
            if (!DownloadDocument(m_parameters.ctConsequentialURI, downloadHandler, out ctcg))
            {
                m_isProcessing = false;
                return false;
            }
            try
            {
                FTWContainer ftwContainer = JsonUtility.FromJson<FTWContainer>(ftw);
                CTContainer ctContainer = JsonUtility.FromJson<CTContainer>(ct);
                FTWChainContainer ftwsContainer = JsonUtility.FromJson<FTWChainContainer>(ftwstory);
                CTChainContainer ctsContainer = JsonUtility.FromJson<CTChainContainer>(ctstory);
                FTWConsequentialContainer ftwcgContainer = JsonUtility.FromJson<FTWConsequentialContainer>(ftwcg);
                CTConsequentialContainer ctcgContainer = JsonUtility.FromJson<CTConsequentialContainer>(ctcg);
                // Stores the cloud version from the last UpdateVersion in the container.
                GDocumentContainer lvContainer = DocumentReader.ConvertContainer(ftwContainer, ctContainer, ftwsContainer, ctsContainer, ftwcgContainer, ctcgContainer, m_versionHandler.CloudVersion);
                if (lvContainer != null)
                {
                    string json = JsonUtility.ToJson(lvContainer, true);
                    File.WriteAllText(downloadPath, json);
                    m_infos.localVersion = m_versionHandler.CloudVersion;
                    Debug.LogFormat("write document success: {0}", downloadPath);
                }
                else
                {
                    Debug.LogError("error on converting document");
                }

                // A null conversion is logged and returns false, as an exception does.
                m_isProcessing = false;
                return lvContainer != null;
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
            // Reached only when parsing, conversion or writing throws.
            m_isProcessing = false;
            return false;
        }

        /// <summary>
        /// On a 200, hands back the downloaded text; otherwise logs the status with the URI and
        /// hands back an empty string.
        /// </summary>
        public bool DownloadDocument(string uri, EditorDownloadHandler downloadHandler, out string content)
        {
            long downloadResponseCode = downloadHandler.DownloadDocument(m_loginHandler.XAuthToken, uri);
            if (downloadResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                content = downloadHandler.DownloadedText;
                return true;
            }
            else
            {
                Debug.LogFormat("{0}\n{1}", BrirelinAPI.GetResponseMessage(downloadResponseCode), uri);
                content = "";
                return false;
            }
        }
        /// <summary>
        /// The path is resolved here and again inside BrirelinAPI.GetDocument; since the first
        /// result is rooted, the second leaves it unchanged.
        /// </summary>
        public GDocumentContainer GetDocument()
        {
            return BrirelinAPI.GetDocument(BrirelinAPI.GetDownloadPath(m_parameters.downloadPath));
        }

    }
}
