/*
 * Logs in from a coroutine. It waits a frame, resets the token and status, POSTs the escaped JSON
 * credentials to the login URI, and yields until the reply arrives. ResponseCode holds the HTTP
 * status. XAuthToken is set from the JWT field only on the OK code. Callers read both fields after
 * yielding on IE_Login.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace Grammarian.Brirelin
{
    public class RuntimeLoginHandler : ILoginHandler
    {
        public string XAuthToken { get; private set; }
        public long ResponseCode { get; private set; }

        public IEnumerator IE_Login(string username, string password, string loginURI)
        {
            yield return null;
            ResponseCode = 0;
            XAuthToken = null;

            string jsonParameter = LoginUtils.GetLoginJSON(username, password);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonParameter);

            DownloadHandler downloadHandler = new DownloadHandlerBuffer();

            UploadHandler uploadHandler = new UploadHandlerRaw(bytes);
            uploadHandler.contentType = "application/json";

            Debug.Log("--- Runtime Login Handler Begin ---");
            using (UnityWebRequest www = new UnityWebRequest(loginURI, UnityWebRequest.kHttpVerbPOST, downloadHandler, uploadHandler))
            {
                www.SetRequestHeader("Content-Type", "application/json");
                www.SetRequestHeader("Accept", "application/json");

                yield return www.SendWebRequest();
                
                ResponseCode = www.responseCode;
                // Any other code leaves XAuthToken null, which RuntimeBrirelinAPI.IsLoggedIn reads
                // as logged out.
                if (ResponseCode == BrirelinAPI.OK_RESPONSE_CODE)
                {
                    // JsonUtility matches the "JWT" key by exact field name; a reply without that
                    // key leaves the token null.
                    LoginUtils.LoginResponse response = JsonUtility.FromJson<LoginUtils.LoginResponse>(www.downloadHandler.text);
                    XAuthToken = response.JWT;
                }

            }
            Debug.Log("--- Runtime Login Handler End ---");
        }
    }
}
