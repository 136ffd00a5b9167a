/*
 * Lists every stage with its string ID, numeric ID and index, loaded lazily from Resources, and
 * converts between these forms; in demo mode the maximum-stage lookups stop at the demo's
 * configured last stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian
{
    public class StageInfo : ScriptableObject
    {
        private static StageInfo m_instance;

        public static StageInfo Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = Resources.Load<StageInfo>("StageInfo");
                }

                return m_instance;
            }
        }

        public List<Data> data;

        [Serializable]
        public struct Data
        {
            public string stringID;
            public int intID;
            public int index;
        }

        /// <summary>
        /// Turns "major.minor" into major*100+minor, e.g. "2.15" gives 215 and "3" gives 300; order
        /// holds only while minor parts stay below 100. A null or non-numeric ID gives 0.
        /// </summary>
        public int GetIntID(string briefingID)
        {
            try
            {
                int id = 0;
                string[] parts = briefingID.Split('.');
                id += System.Convert.ToInt32(parts[0]) * 100;
                if (parts.Length > 1)
                    id += System.Convert.ToInt32(parts[1]);

                return id;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Position in the data list, or -1 when the ID is not listed.
        /// </summary>
        public int GetIndex(string briefingID)
        {
            return data.FindIndex(x => x.stringID == briefingID);
        }

        /// <summary>
        /// Outside demo mode this is the index field of the last entry; in demo mode it is the list
        /// position of the demo's last stage.
        /// </summary>
        public int GetMaxStageIndex()
        {
            if (!GameplaySettings.Instance.EnableDemo)
                return data[data.Count - 1].index;
            else
                return GetIndex(GameplaySettings.Instance.demoSettings.maxStageID);
        }
        
        public string GetMaxBriefingID()
        {
            if (!GameplaySettings.Instance.EnableDemo)
                return data[data.Count - 1].stringID;
            else
                return GameplaySettings.Instance.demoSettings.maxStageID;
        }

        public string GetBriefingID(int levelIndex)
        {
            try
            {
                return data[levelIndex].stringID;
            }
            catch
            {
                return "";
            }
        }
        
        /// <summary>
        /// In demo mode Find returns a default entry, with intID 0, when the demo stage is not
        /// listed.
        /// </summary>
        public int GetMaxIntID()
        {
            try
            {
                if (!GameplaySettings.Instance.EnableDemo)
                    return data[data.Count - 1].intID;
                else
                    return data.Find(x => x.stringID == GameplaySettings.Instance.demoSettings.maxStageID).intID;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Text before the first dot, e.g. "2.15" gives "2"; a null ID gives an empty string.
        /// </summary>
        public static string GetTopicID(string stageID)
        {
            try
            {
                string[] parts = stageID.Split('.');
                return parts[0];
            }
            catch
            {
            }

            return "";
        }
    }
}
