/*
 * Maps a stage ID to the job, salary and office scene that apply at that stage, loading itself
 * lazily from Resources. Every lookup goes through StageInfo: salary, scene, display name and the
 * public job title compare numeric IDs from GetIntID, while next and previous job titles and the
 * promotion, demotion and office checks use positions from GetIndex. jobData and officeData are
 * walked from the end and return the first entry the stage reaches, so both must be sorted by
 * ascending minStageID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian
{
    public class OfficeSettings : ScriptableObject
    {
        static OfficeSettings m_instance;

        public static OfficeSettings Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = Resources.Load<OfficeSettings>("OfficeSettings");
                }

                return m_instance;
            }
        }

        public int maxFailsToDowngrade;

        public float tickInSecond;

        public int minutePerTick;

        public List<OfficeData> officeData;

        public List<JobData> jobData;

        //--------------publics---------------//
        public GameplaySettings.TimeSettings GetTimeSettings()
        {
            return new GameplaySettings.TimeSettings()
            {
                tickInSecond = tickInSecond,
                minutePerTick = minutePerTick
            };
        }

        /// <summary>
        /// Example: jobs starting at "1.1" and "3.1" with stage "2.4" compare 204 against 301, then
        /// 101, and return the first job's salary; a stage below every job gives 0, and any
        /// exception is logged and also gives 0.
        /// </summary>
        public int GetBaseSalary(string stageID)
        {
            try
            {
                int intID = StageInfo.Instance.GetIntID(stageID);
                for (int i = jobData.Count - 1; i >= 0; i--)
                {
                    int minIntID = StageInfo.Instance.GetIntID(jobData[i].minStageID);
                    if (intID >= minIntID)
                        return jobData[i].baseSalary;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Same threshold walk over officeData; null when no office starts at or before the stage,
        /// or on a logged error.
        /// </summary>
        public string GetSceneName(string stageID)
        {
            try
            {
                int intID = StageInfo.Instance.GetIntID(stageID);
                for (int i = officeData.Count - 1; i >= 0; i--)
                {
                    int minIntID = StageInfo.Instance.GetIntID(officeData[i].minStageID);
                    if (intID >= minIntID)
                        return officeData[i].sceneName;
                }

                return null;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                return null;
            }
        }

        public string GetDisplayName(string stageID)
        {
            try
            {
                int intID = StageInfo.Instance.GetIntID(stageID);
                for (int i = officeData.Count - 1; i >= 0; i--)
                {
                    int minIntID = StageInfo.Instance.GetIntID(officeData[i].minStageID);
                    if (intID >= minIntID)
                        return officeData[i].displayName;
                }

                return null;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Uses numeric IDs like GetBaseSalary but without a catch, and returns an empty string
        /// when no job matches.
        /// </summary>
        public string GetJobTitle(string stageID)
        {
            int intID = StageInfo.Instance.GetIntID(stageID);
            for (int i = jobData.Count - 1; i >= 0; i--)
            {
                int minIntID = StageInfo.Instance.GetIntID(jobData[i].minStageID);
                if (intID >= minIntID)
                    return jobData[i].title;
            }

            return "";
        }

        /// <summary>
        /// True for the stage just before a job's first stage, as computed by GetPromotionIDs.
        /// </summary>
        public bool WillBePromoted(string stageID)
        {
            List<string> promotionIDs = GetPromotionIDs(jobData);

            if (promotionIDs == null)
                return false;
            
            return promotionIDs.Contains(stageID);

        }

        /// <summary>
        /// True when the stage is the first stage of any job except the first one in jobData.
        /// </summary>
        public bool WillBeDemoted(string stageID)
        {
            List<string> demotionIDs = GetDemotionIDs(jobData);

            if (demotionIDs == null)
                return false;
            
            return demotionIDs.Contains(stageID);

        }

        List<string> GetPromotionIDs(List<JobData> jobData)
        {
            List<string> list = new List<string>();
            int min = 0;
            int max = StageInfo.Instance.GetMaxStageIndex();
            foreach (JobData data in jobData)
            {
                try
                {
                    // The briefing one position before the job begins; e.g. a job starting at
                    // position 5 yields the ID at position 4. An unknown minStageID gives -2 and
                    // is dropped.
                    int index = StageInfo.Instance.GetIndex(data.minStageID) - 1;
                    // Strict bounds leave out position 0, so a job starting at position 1 adds
                    // nothing, and also leave out the maximum stage index.
                    if (index > min && index < max)
                        list.Add(StageInfo.Instance.GetBriefingID(index));
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex.ToString());
                }
            }

            return list;
        }

        List<string> GetDemotionIDs(List<JobData> jobData)
        {
            List<string> list = new List<string>();

            for (int i = 1; i < jobData.Count; i++)
            {
                list.Add(jobData[i].minStageID);
            }

            return list;
        }

        public string GetNextJobTitle(string stageID)
        {
            // An unknown stage gives -1, which becomes 0 after the +1 and the clamp, so the first
            // stage's title is used.
            int briefingIndex = StageInfo.Instance.GetIndex(stageID);
            // The upper bound is the index field of StageInfo's last entry.
            briefingIndex = Mathf.Clamp(briefingIndex + 1, 0, StageInfo.Instance.data[StageInfo.Instance.data.Count - 1].index);

            return GetJobTitle(briefingIndex);
        }

        public string GetPreviousJobTitle(string stageID)
        {
            int briefingIndex = StageInfo.Instance.GetIndex(stageID);
            briefingIndex = Mathf.Clamp(briefingIndex - 1, 0, StageInfo.Instance.data[StageInfo.Instance.data.Count - 1].index);

            return GetJobTitle(briefingIndex);
        }

        /// <summary>
        /// Compares list positions rather than numeric IDs, skipping jobs whose minStageID is
        /// missing from StageInfo; returns an empty string when nothing matches.
        /// </summary>
        string GetJobTitle(int briefingIndex)
        {
            for (int i = jobData.Count - 1; i >= 0; i--)
            {
                int minBriefingIndex = StageInfo.Instance.GetIndex(jobData[i].minStageID);
                if (minBriefingIndex < 0)
                    continue;

                if (briefingIndex >= minBriefingIndex)
                    return jobData[i].title;
            }

            return "";
        }

        public bool WillUpgradeOffice(string stageID)
        {
            List<string> upgradeOfficeIDs = GetUpgradeOfficeIDs(officeData);
            
            if (upgradeOfficeIDs == null)
                return false;
            
            return upgradeOfficeIDs.Contains(stageID);
        }
        
        public bool WillDowngradeOffice(string stageID)
        {
            List<string> downgradeOfficeIDs = GetDowngradeOfficeIDs(officeData);
            
            if (downgradeOfficeIDs == null)
                return false;
            
            return downgradeOfficeIDs.Contains(stageID);
        }

        List<string> GetUpgradeOfficeIDs(List<OfficeData> officeData)
        {
            List<string> list = new List<string>();
            int min = 0;
            int max = StageInfo.Instance.GetMaxStageIndex();
            foreach (OfficeData data in officeData)
            {
                try
                {
                    int index = StageInfo.Instance.GetIndex(data.minStageID) - 1;
                    // Unlike the promotion check, both bounds are inclusive, so an office starting
                    // at position 1 marks position 0.
                    if (index >= min && index <= max)
                        list.Add(StageInfo.Instance.GetBriefingID(index));
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex.ToString());
                }
            }

            return list;
        }

        List<string> GetDowngradeOfficeIDs(List<OfficeData> officeData)
        {
            List<string> list = new List<string>();

            foreach (OfficeData data in officeData)
            {
                try
                {
                    // The office that starts at the first stage has no office below it.
                    if (StageInfo.Instance.GetIndex(data.minStageID) > 0)
                        list.Add(data.minStageID);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex.ToString());
                }
            }

            return list;
        }

        [Serializable]
        public struct JobData
        {
            public string title;
            public string minStageID;
            public int baseSalary;
        }

        [Serializable]
        public struct OfficeData
        {
            public string displayName;
            public string sceneName;
            public string minStageID;
        }
    }
}
