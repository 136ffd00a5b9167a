/*
 * Logs in synchronously by POSTing the username and password as JSON to the login URI, then
 * blocking until the request is no longer in progress. It resets ResponseCode and XAuthToken at
 * the start of every call. It sets the token from the reply's JWT only when the status is the OK
 * code. Any exception is logged, and the method returns the last recorded code, which is 0 if no
 * reply arrived before the exception.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Grammarian.Brirelin
{
    public class EditorLoginHandler : ILoginHandler
    {
        public string XAuthToken { get; private set; }
        public long ResponseCode { get; private set; }

        public long Login(string username, string password, string loginURI)
        {
            // Reset first so a token or status from an earlier login never survives a failed one.
            ResponseCode = 0;
            XAuthToken = null;

            try
            {
                string jsonParameter = LoginUtils.GetLoginJSON(username, password);
                byte[] bytes = Encoding.UTF8.GetBytes(jsonParameter);

                DownloadHandler downloadHandler = new DownloadHandlerBuffer();

                UploadHandler uploadHandler = new UploadHandlerRaw(bytes);
                uploadHandler.contentType = "application/json";

                using (UnityWebRequest www = new UnityWebRequest(loginURI, UnityWebRequest.kHttpVerbPOST, downloadHandler, uploadHandler))
                {
                    www.SetRequestHeader("Content-Type", "application/json");
                    www.SetRequestHeader("Accept", "application/json");
                    // SendWebRequest is not awaited; the empty loop below spins the calling thread
                    // until the result changes, so Login blocks until the server replies or the
                    // request fails.
                    www.SendWebRequest();

                    while (www.result == UnityWebRequest.Result.InProgress) { };

                    ResponseCode = www.responseCode;

                    // Only the OK code leads to parsing the body; every other code leaves
                    // XAuthToken null.
                    if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                    {
                        LoginUtils.LoginResponse response = JsonUtility.FromJson<LoginUtils.LoginResponse>(www.downloadHandler.text);
                        XAuthToken = response.JWT;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return ResponseCode;
        }

    }
}
