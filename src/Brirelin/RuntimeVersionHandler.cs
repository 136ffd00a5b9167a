/*
 * Fetches the cloud document version from a coroutine and reads the local version synchronously.
 * IE_FetchCloudVersion GETs the version URI with the token in X-Authorization. On the OK code it
 * keeps the last document_version entry as CloudVersion. ReadLocalVersion loads the saved
 * container file and keeps its version field. Both start from 0, so 0 marks an unknown version on
 * either side when RuntimeBrirelinAPI compares the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Grammarian.Document;

namespace Grammarian.Brirelin
{
    public class RuntimeVersionHandler : IVersionHandler
    {
        public long ResponseCode { get; private set; }
        public float LocalVersion { get; private set; }
        public float CloudVersion { get; private set; }

        public IEnumerator IE_FetchCloudVersion(string xAuthToken, string versionURI)
        {
            yield return null;
            ResponseCode = 0;
            // Cleared before the request so a failed fetch reports 0 rather than the previous
            // version.
            CloudVersion = 0;

            DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
            UploadHandler uploadHandler = new UploadHandlerRaw(null);
            uploadHandler.contentType = "application/json";

            Debug.Log("--- Runtime Version Handler Begin ---");
            using (UnityWebRequest www = new UnityWebRequest(versionURI, UnityWebRequest.kHttpVerbGET, downloadHandler, null))
            {
                www.SetRequestHeader("X-Authorization", xAuthToken);

                // Yielding on the send suspends the coroutine until the request completes, without
                // blocking the frame.
                yield return www.SendWebRequest();

                ResponseCode = www.responseCode;

                if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                {
                    VersionUtils.VersionResponse response = JsonUtility.FromJson<VersionUtils.VersionResponse>(www.downloadHandler.text);
                    CloudVersion = VersionUtils.GetVersion(response);
                }
            }
            Debug.Log("--- Runtime Version Handler End ---");
        }

        /// <summary>
        /// A missing file or a parse error is swallowed, leaving LocalVersion at 0, and the result
        /// is true only for a positive version.
        /// </summary>
        public bool ReadLocalVersion(string path)
        {
            LocalVersion = 0;
            try
            {
                string jsonString = System.IO.File.ReadAllText(path);

                GDocumentContainer container = JsonUtility.FromJson<GDocumentContainer>(jsonString);
                LocalVersion = container.version;
            }
            catch { }

            return LocalVersion > 0;
        }
    }
}
