/*
 * Holds battle tuning values in an asset loaded lazily from Resources, and works out which stage a
 * demoted player is sent to. GetDemotedStageID moves the stage index back by demotePenalty. The
 * result is clamped so it never drops below the first stage of the same topic, which
 * GetDemoteMinIndex finds by scanning the stage data in order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Grammarian.Gameplay;

namespace Grammarian.Battle
{
    public class BattleSettings : ScriptableObject
    {
        private static BattleSettings m_instance = null;
        /// <summary>
        /// Loads the asset named BattleSettings from a Resources folder on first access and caches
        /// it; this yields null if no such asset exists.
        /// </summary>
        public static BattleSettings Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = Resources.Load<BattleSettings>("BattleSettings");

                return m_instance;
            }
        }

        [Tooltip("in seconds")]
        public float durationPerDocument = 60;

        public float winningGap;
        public float correctScore;
        public float missedPenalty;

        [Tooltip("in level stage")]
        public int demotePenalty = -3;

        public int minCombo;
        public float comboBonus;

        public static readonly float MAX_THINGKING_RATE = 30;

        public List<AIData> AI;

        /// <summary>
        /// For example, at index 12 with a penalty of -3 and a topic that starts at index 10,
        /// Clamp(9, 10, max) gives 10. Any exception returns the current stage unchanged.
        /// </summary>
        public string GetDemotedStageID(string currentStage)
        {
            try
            {
                int currentIndex = StageInfo.Instance.GetIndex(currentStage);
                int demoteMinIndex = GetDemoteMinIndex(currentStage);
                int levelCount = StageInfo.Instance.GetMaxStageIndex();

                // The topic's lowest index is the lower clamp bound.
                int index = Mathf.Clamp(currentIndex + demotePenalty, demoteMinIndex, levelCount);
                Debug.Log("min demote index:" + demoteMinIndex);

                return StageInfo.Instance.GetBriefingID(index);
            }
            catch { }

            return currentStage;
        }

        /// <summary>
        /// Returns the first stage index whose topic matches, or 0 when nothing matches or an
        /// exception occurs.
        /// </summary>
        private int GetDemoteMinIndex(string currentStage)
        {
            try
            {
                string currentTopic = StageInfo.GetTopicID(currentStage);

                for (int si = 0; si < StageInfo.Instance.data.Count; si++)
                {
                    if (currentTopic == StageInfo.GetTopicID(StageInfo.Instance.data[si].stringID))
                        return si;
                }
            }
            catch { }

            return 0;
        }

        [Serializable]
        public struct AIData
        {
            public string topicID;

            public Vector2 refreshRate;

            [Range(0, 100)]
            public int accuracy;
        }
    }
}
