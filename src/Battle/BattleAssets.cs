/*
 * Holds the battle's art and dialog assets and picks among them. The player portrait follows the
 * gender stored in the save data, and enemy data is matched by the topic of a stage ID. Both
 * lookups swallow exceptions and fall back to a default entry: the male portrait or the first
 * enemy.
 */
using UnityEngine;

using System.Collections.Generic;

using Grammarian.Gameplay;
using Grammarian.PlayerSave;
using Grammarian.Screens;

namespace Grammarian.Battle
{
    public class BattleAssets : ScriptableObject
    {
        [SerializeField] private Sprite m_malePlayerPortrait = null;
        [SerializeField] private Sprite m_femalePlayerPortrait = null;

        public Sprite PlayerPortrait
        {
            get
            {
                try
                {
                    var gen = SavegameManager.Instance.data.playerGender;
                    return gen == Gender.Female ? m_femalePlayerPortrait : m_malePlayerPortrait;
                }
                catch { }

                return m_malePlayerPortrait;
            }
        }

        public DialogAssets playerDialog;
        
        public List<EnemyData> enemyData;

        /// <summary>
        /// If no entry has the stage's topic, or the lookup throws, the first entry is returned, so
        /// the list needs at least one entry.
        /// </summary>
        public EnemyData GetEnemyData(string stageID)
        {
            try
            {
                string topicID = StageInfo.GetTopicID(stageID);

                var index = enemyData.FindIndex(x => x.topicID == topicID);
                if (index >= 0)
                    return enemyData[index];
            }
            catch { }

            return enemyData[0];    
        }

        [System.Serializable]
        public struct EnemyData
        {
            public string topicID;
            public Sprite sprite;
            public string name;
            public DialogAssets dialog;
        }
    }
}
