/*
 * Builds the login request body by hand, escaping backslashes and quotes inside the username and
 * password so each stays within its JSON string.
 */
using System;
using UnityEngine;

namespace Grammarian.Brirelin
{
    public class LoginUtils
    {
        [Serializable]
        public struct LoginResponse
        {
            public string JWT;
        }

        public static string GetLoginJSON(string username, string password)
        {
            string json =
                "{" +
                string.Format("\"username\":\"{0}\", \"password\":\"{1}\"", EscapeJSON(username), EscapeJSON(password)) +
                "}";

            return json;
        }

        private static string EscapeJSON(string value)
        {
            // Null or empty input is returned as is; string.Format renders null as an empty
            // string, so the field becomes "".
            if (string.IsNullOrEmpty(value)) { return value; }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
