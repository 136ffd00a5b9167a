/*
 * Drives the document service as one persistent object. It logs in, compares local and cloud
 * document versions, and downloads six JSON sets, which it merges into one container file. It then
 * loads that file into DocumentAssets. A single m_isProcessing flag keeps the three coroutines
 * from overlapping. Each coroutine waits a frame, refuses to start if the flag is set, and clears
 * the flag on every exit after setting it. Login chains into a version update; version update and
 * download both need a token. UpdateDocumentAssets runs synchronously and reads whatever file the
 * last download wrote.
 */
using System;
using System.IO;
using System.Collections;
using Grammarian.Document;
using Grammarian.UI;
using UnityEngine;

namespace Grammarian.Brirelin
{
    public class RuntimeBrirelinAPI : PersistentObject<RuntimeBrirelinAPI>
    {
        /// <summary>
        /// Supplies the credentials, every URI and the download path used by all requests here.
        /// </summary>
        [SerializeField] private APIParameters m_parameters;
        [SerializeField] private DocumentAssets m_documentAssets;
        private RuntimeLoginHandler m_loginHandler = new RuntimeLoginHandler();
        private RuntimeVersionHandler m_versionHandler = new RuntimeVersionHandler();
        /// <summary>
        /// Holds the token and both versions in serialized form; each value changes only after its
        /// request succeeds.
        /// </summary>
        [SerializeField] private BrirelinAPI.Infos m_infos;

        /// <summary>
        /// Shared by login, version update and download, so only one of them runs at a time.
        /// </summary>
        private bool m_isProcessing;

        private Coroutine m_loginCoroutine;
        private Coroutine m_versionCoroutine;
        private Coroutine m_downloadCoroutine;

        public bool IsProcessing { get { return m_isProcessing; } }
        public bool IsLoggedIn { get { return m_loginHandler != null && !string.IsNullOrEmpty(m_loginHandler.XAuthToken); } }
        /// <summary>
        /// This is also true after a failed fetch, because CloudVersion is then 0; for example,
        /// local 1.2 against cloud 0 gives true.
        /// </summary>
        public bool HasDifferentVersion { get { return m_versionHandler != null && (m_versionHandler.LocalVersion != m_versionHandler.CloudVersion);  } }
        
        public float LocalVersion { get { return m_versionHandler == null ? 0 : m_versionHandler.LocalVersion; } }
        public float CloudVersion { get { return m_versionHandler == null ? 0 : m_versionHandler.CloudVersion; } }

        public IEnumerator IE_Login()
        {
            yield return null;
            if (m_isProcessing)
            {
                Debug.Log("Login failed. There is another running process");
                yield break;
            }

            m_isProcessing = true;

            // Cleared first so a failed login leaves no old token in m_infos; IsLoggedIn reads the
            // handler's token, which IE_Login also resets.
            m_infos.xAuthToken = "";
            // Stopping a leftover login coroutine keeps two requests from writing the same handler
            // fields.
            if (m_loginCoroutine != null) { StopCoroutine(m_loginCoroutine); }
            m_loginCoroutine = StartCoroutine(m_loginHandler.IE_Login(m_parameters.username, m_parameters.password, m_parameters.loginURI));
            yield return m_loginCoroutine;

            if (m_loginHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                m_infos.xAuthToken = m_loginHandler.XAuthToken;
            }

            // Cleared before chaining; if it were still set, IE_UpdateVersion would see it and
            // stop.
            m_isProcessing = false;
            Debug.LogFormat("(login) {0}", BrirelinAPI.GetResponseMessage(m_loginHandler.ResponseCode));

            if (IsLoggedIn)
            {
                yield return StartCoroutine(IE_UpdateVersion());
            }
        }

        public IEnumerator IE_UpdateVersion()
        {
            yield return null;

            if (m_isProcessing)
            {
                Debug.Log("Version update failed. There is another running process");
                yield break;
            }

            if (!IsLoggedIn)
            {
                Debug.Log("Version update failed. User is not logged in");
                yield break;
            }

            m_isProcessing = true;

            string path = BrirelinAPI.GetDownloadPath(m_parameters.downloadPath);
            // ReadLocalVersion swallows errors, so a missing file gives local version 0 and
            // HasDifferentVersion then reports a difference against any nonzero cloud version.
            m_versionHandler.ReadLocalVersion(path);
            m_infos.localVersion = m_versionHandler.LocalVersion;
            // Zeroed so m_infos only shows a cloud version fetched by this run.
            m_infos.cloudVersion = 0;

            if (m_versionCoroutine != null) { StopCoroutine(m_versionCoroutine);
            }
            m_versionCoroutine = StartCoroutine(m_versionHandler.IE_FetchCloudVersion(m_loginHandler.XAuthToken, m_parameters.versionURI));
            yield return m_versionCoroutine;

            if (m_versionHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                m_infos.cloudVersion = m_versionHandler.CloudVersion;
            }

            m_isProcessing = false;
            
            Debug.LogFormat("(get_version) {0}", BrirelinAPI.GetResponseMessage(m_versionHandler.ResponseCode));
        }

        public IEnumerator IE_DownloadDocuments()
        {
            yield return null;

            if (m_isProcessing)
            {
                Debug.Log("Version update failed. There is another running process");
                yield break;
            }

            if (!IsLoggedIn)
            {
                Debug.Log("Version update failed. User is not logged in");
                yield break;
            }

            m_isProcessing = true;

            // One handler serves all six downloads; each result is read right after its request
            // and before the handler is started again.
            RuntimeDownloadHandler downloadHandler = new RuntimeDownloadHandler();

            string ftwTxt = "";
            string ftwStoryTxt = "";
            string ftwConsTxt = "";
            string ctTxt = "";
            string ctStoryTxt = "";
            string ctConsTxt = "";

            string path = BrirelinAPI.GetDownloadPath(m_parameters.downloadPath);
            BrirelinAPI.CheckDirectory(path);

            if (m_downloadCoroutine != null) { StopCoroutine(m_downloadCoroutine); }
            // The six downloads run in a fixed order: FTW, CT, FTW story, CT story, FTW
            // consequential, CT consequential. The first non-OK code is logged, the flag is
            // released and the coroutine ends, so nothing is written unless all six succeed.
            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ftwURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ftwTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ftw) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ctURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ctTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ct) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ftwStoryURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ftwStoryTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ftw_story) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ctStoryURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ctStoryTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ct_story) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ftwConsequentialURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ftwConsTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ftw_consequential) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            m_downloadCoroutine = StartCoroutine(downloadHandler.IE_DownloadDocument(m_loginHandler.XAuthToken, m_parameters.ctConsequentialURI));
            yield return m_downloadCoroutine;
            if (downloadHandler.ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
            {
                ctConsTxt = downloadHandler.DownloadedText;
            }
            else
            {
                Debug.LogFormat("(download_ct_consequential) {0}", BrirelinAPI.GetResponseMessage(downloadHandler.ResponseCode));
                m_isProcessing = false;
                yield break;
            }

            try
            {
                // Parse and conversion errors go to the catch, which logs them. An error thrown
                // before WriteAllText leaves the earlier file in place.
                FTWContainer ftwContainer = JsonUtility.FromJson<FTWContainer>(ftwTxt);
                CTContainer ctContainer = JsonUtility.FromJson<CTContainer>(ctTxt);
                FTWChainContainer ftwChainContainer = JsonUtility.FromJson<FTWChainContainer>(ftwStoryTxt);
                CTChainContainer ctChainContainer = JsonUtility.FromJson<CTChainContainer>(ctStoryTxt);
                FTWConsequentialContainer ftwConsContainer = JsonUtility.FromJson<FTWConsequentialContainer>(ftwConsTxt);
                CTConsequentialContainer ctConsContainer = JsonUtility.FromJson<CTConsequentialContainer>(ctConsTxt);

                // The container is stamped with CloudVersion, so a later ReadLocalVersion on the
                // written file returns the version just fetched.
                GDocumentContainer container = DocumentReader.ConvertContainer(ftwContainer, ctContainer,
                    ftwChainContainer, ctChainContainer, 
                    ftwConsContainer, ctConsContainer, 
                    m_versionHandler.CloudVersion);

                if (container != null)
                {
                    // The written file carries the cloud version, so the local version in m_infos
                    // is updated to match once the file is written.
                    string jsonString = JsonUtility.ToJson(container, true);
                    System.IO.File.WriteAllText(path, jsonString);
                    m_infos.localVersion = m_versionHandler.CloudVersion;
                    Debug.LogFormat("write document success: {0}", path);
                }
                else
                {
                    Debug.LogError("error on converting document");
                }
            }
            catch (Exception e) { Debug.Log(e); }

            // Reached after both success and a caught error, so the flag is released on these
            // paths too.
            m_isProcessing = false;
        }

        /// <summary>
        /// Loads the saved file into DocumentAssets, replacing both document lists, then re-reads
        /// the local version and refreshes the on-screen version text. Returns false when the file
        /// is missing, fails to read, or lacks either list.
        /// </summary>
        public bool UpdateDocumentAssets()
        {
            
            string path = BrirelinAPI.GetDownloadPath(m_parameters.downloadPath);

            Debug.Log("--- begin to check if file exist ---");
            if (!File.Exists(path)) { return false; }
            Debug.Log("file path:" + BrirelinAPI.GetDownloadPath(m_parameters.downloadPath));
            Debug.Log("--- end to check if file exist ---");

            Debug.Log("--- begin GDocumentContainer ---");

            try
            {
                GDocumentContainer container = BrirelinAPI.GetDocument(path);
                
                // An empty or null list on either side rejects the whole file, and DocumentAssets
                // keeps its previous lists.
                if(GContainerIsEmpty(container))
                    return false;
                
                // New lists are built from the container's, so DocumentAssets does not hold the
                // container's own list objects.
                m_documentAssets.ftwDocuments = new System.Collections.Generic.List<GDocument>(container.ftwDocuments);
                m_documentAssets.ctDocuments = new System.Collections.Generic.List<GDocument>(container.ctDocuments);

                Debug.LogFormat("Documents are updated to version: {0}", container.version);
            }
            catch (Exception e)
            {
                Debug.Log("error:" + e.Message);
                Debug.Log("inner exception" + e.InnerException);
                return false;
            }

            Debug.Log("--- End GDocumentContainer ---");

            try
            {
                // Errors here are swallowed because the documents are already loaded; only the
                // version display is affected.
                m_versionHandler.ReadLocalVersion(path);
                UpdateVersionInMainMenu();
            }
            catch { }

            if (m_documentAssets.ftwDocuments.Count <= 0)
            { return m_documentAssets.ctDocuments.Count > 0; }

            return true;
        }

        private void UpdateVersionInMainMenu()
        {
            // FindObjectOfType returns null when no active VersionText is in the scene, and the
            // refresh is then skipped.
            VersionText versionUI = FindObjectOfType<VersionText>();
            if(versionUI != null)
            {
                versionUI.UpdateText();
            }
        }

        private bool GContainerIsEmpty(GDocumentContainer container)
        {
            if( container.ctDocuments == null || container.ctDocuments.Count <=0 )
                return true;
            if( container.ftwDocuments == null || container.ftwDocuments.Count <=0 )
                return true;
            return false;

        }
    }
}
