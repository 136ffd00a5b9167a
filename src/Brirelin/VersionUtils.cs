/*
 * Describes the version endpoint's JSON and picks the current document version from it.
 */
using System;
using UnityEngine;

namespace Grammarian.Brirelin
{
    public class VersionUtils 
    {
        [Serializable]
        public struct DocVersion
        {
            public float version;
            public string release_note;
        }

        [Serializable]
        public struct VersionResponse
        {
            public bool success;
            public DocVersion[] document_version;
            public int totalRecordCount;
            public string version;
        }

        public static float GetVersion(VersionResponse versionResponse)
        {
            try
            {
                // The last array element is treated as current; for [1.0, 1.1, 1.2] this returns
                // 1.2. A null or empty array throws into the catch and gives 0.
                return versionResponse.document_version[versionResponse.document_version.Length-1].version;
            }
            catch { }

            return 0;
        }

    }
}
