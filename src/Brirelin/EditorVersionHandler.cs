/*
 * Fetches the cloud document version and reads the local one, both synchronously.
 * FetchCloudVersion GETs the version URI with the token in an X-Authorization header and spins
 * until the request finishes. On the OK code it keeps the newest version from the reply.
 * ReadLocalVersion loads the saved document container at a path and keeps its version field. Each
 * method sets its output to 0 first, so 0 stands for an unknown version after any failure.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Grammarian.Document;

namespace Grammarian.Brirelin
{
    public class EditorVersionHandler : IVersionHandler
    {
        public long ResponseCode { get; private set; }
        public float LocalVersion { get; private set; }
        public float CloudVersion { get; private set; }

        public long FetchCloudVersion(string xAuthToken, string versionURI)
        {
            ResponseCode = 0;
            CloudVersion = 0;

            try
            {
                DownloadHandler downloadHandler = new DownloadHandlerBuffer();
                UploadHandler uploadHandler = new UploadHandlerRaw(null);
                uploadHandler.contentType = "application/json";

                using (UnityWebRequest www = new UnityWebRequest(versionURI, UnityWebRequest.kHttpVerbGET, downloadHandler, null))
                {
                    // The token from a prior login authenticates this request through the
                    // X-Authorization header.
                    www.SetRequestHeader("X-Authorization", xAuthToken);
                    www.SendWebRequest();

                    while (www.result == UnityWebRequest.Result.InProgress) { };

                    ResponseCode = www.responseCode;

                    if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                    {
                        VersionUtils.VersionResponse response = JsonUtility.FromJson<VersionUtils.VersionResponse>(www.downloadHandler.text);
                        // GetVersion takes the last entry of document_version and yields 0 when
                        // that array is missing or empty.
                        CloudVersion = VersionUtils.GetVersion(response);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return ResponseCode;
        }

        /// <summary>
        /// Read and parse errors are swallowed and leave LocalVersion at 0. The result is true only
        /// for a positive version, so a file stamped 0 counts the same as no file.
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
