/*
 * Central gameplay tuning asset, loaded from Resources through Instance, whose nested settings
 * types each pair one area's values with helpers that turn them into lookups or random draws:
 * document counts per level, mood-driven procrastination and stamina, combo tiers and score tags.
 * The mood bonus and combo lookups scan their lists from the end, so those lists must be authored
 * in ascending order, while score tags are matched from the front and need descending order.
 * Cheat, demo and test mode flags are exposed read-only.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Grammarian.Gameplay;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;

namespace Grammarian
{
    public class GameplaySettings : ScriptableObject
    {
        static GameplaySettings m_instance;

        [SerializeField]
        bool m_enableCheat = false;

        [SerializeField]
        bool m_enableDemo = false;

        public DemoSettings demoSettings;

        [SerializeField]
        bool m_enableTestMode = false;

        public TestModeSettings testMode;

        public string mainMenuScene;
        public string battleScene;
        public string introScene;
        public string outroScene;
        public string endDemoScene;
        public string creditsScene;

        public DocumentSettings document;

        public StaminaSettings stamina;

        public MoodSettings mood;

        public ComboSettings combo;

        public BruteAnswerSettings bruteAnswer;

        public ScoreSettings score;

        [Serializable]
        public struct DocumentSettings
        {
            public ParticleSystem.MinMaxCurve documentCount;

            [Range(0, 100)] public int currentSubtopicPercentage;

            [Range(0, 100)] public int currentTopicPercentage;

            [Range(0, 100)] public int previousSubtopicPercentage;

            /// <summary>
            /// Floored at 1 so the P* properties never divide by zero when all three percentages
            /// are 0; returning float makes those divisions non-integer.
            /// </summary>
            float M_Total =>
                Math.Max(1, currentSubtopicPercentage
                            + currentTopicPercentage
                            + previousSubtopicPercentage);

            /// <summary>
            /// Normalises against the sum, so the weights need not add to 100: 30, 30 and 0 give
            /// 0.5, 0.5 and 0, and all zeros give 0 for each.
            /// </summary>
            public float PCurrentSubtopic => (currentSubtopicPercentage / M_Total);
            public float PCurrentTopic => (currentTopicPercentage / M_Total);
            public float PPreviousSubtopic => (previousSubtopicPercentage / M_Total);

            /// <summary>
            /// Both curves are sampled at the level index and truncated, e.g. 2.7 and 4.9 give min
            /// 2 and max 4; min is at least 1 and max at least min, and the +1 turns the exclusive
            /// upper bound of integer Random.Range inclusive, so 2 to 4 can come back.
            /// </summary>
            public int GetDocumentCount(int lvIndex)
            {
                float x = lvIndex;
                int min = Mathf.Max(1, (int) documentCount.curveMin.Evaluate(x));
                int max = Mathf.Max(min, (int) documentCount.curveMax.Evaluate(x));
                return Random.Range(min, max + 1);
            }

            /// <summary>
            /// Same bounds as GetDocumentCount without the random draw, so a shown range matches
            /// what can be drawn.
            /// </summary>
            public void GetMinMaxDocument(int lvIndex, out int min, out int max)
            {
                float x = lvIndex;
                min = Mathf.Max(1, (int) documentCount.curveMin.Evaluate(x));
                max = Mathf.Max(min, (int) documentCount.curveMax.Evaluate(x));
            }
        }

        [Serializable]
        public struct MoodSettings
        {
            public List<BonusData> bonusMood;

            public AnimationCurve probability;

            public List<string> checkingTime;

            public const float MAX = 5f;

            /// <summary>
            /// Mood is clamped to 0..MAX first, so values outside that range read the curve's end
            /// points.
            /// </summary>
            public float GetProbability(float moodValue)
            {
                moodValue = Mathf.Clamp(moodValue, 0, MAX);
                return probability.Evaluate(moodValue);
            }

            /// <summary>
            /// Truncates the probability, e.g. 0.499 becomes 49.
            /// </summary>
            public int GetPercentage(float moodValue)
            {
                return (int) (GetProbability(moodValue) * 100f);
            }

            /// <summary>
            /// Random.Range(0, 100) yields 0 to 99, so the chance is percentage in 100: 0 never
            /// procrastinates, 100 or more always does.
            /// </summary>
            public bool WillProcrastinate(float moodValue)
            {
                int percentage = GetPercentage(moodValue);
                return Random.Range(0, 100) < percentage;
            }

            public List<DateTime> GetCheckingTime()
            {
                List<DateTime> time = new List<DateTime>();
                foreach (string item in checkingTime)
                    time.Add(TimeManager.ParseTime(item));

                return time;
            }

            /// <summary>
            /// Walks from the highest tier down and returns the first whose minPassingGrade the
            /// grade reaches, so bonusMood must be sorted ascending; e.g. tiers 50→1 and 80→2 give
            /// 2 for a grade of 85, 1 for 60 and 0 below 50. A null list is caught and also gives
            /// 0.
            /// </summary>
            public float GetBonusMood(int passingGrade)
            {
                try
                {
                    for (int i = bonusMood.Count - 1; i >= 0; i--)
                    {
                        if (passingGrade >= bonusMood[i].minPassingGrade)
                            return bonusMood[i].bonusMood;
                    }
                }
                catch
                {
                    // ignored
                }

                return 0;
            }

            /// <summary>
            /// Linear in the clamped mood: 0 gives 2, 3 gives 1 and 5 gives about 0.33, so higher
            /// mood lowers the modifier.
            /// </summary>
            public float GetStaminaModifier(float mood)
            {
                mood = Mathf.Clamp(mood, 0.0f, MAX);
                return mood / (-3f) + 2.0f;
            }

            [Serializable]
            public struct BonusData
            {
                public int minPassingGrade;
                public int bonusMood;
            }
        }

        [Serializable]
        public class ComboSettings
        {
            public int maxCombo;

            public AnimationCurve cooldown;

            public List<Data> data;

            public OverloadSettings overloadSettings;

            /// <summary>
            /// minComboLv of the first entry, or 0 when the list is null or empty; with ascending
            /// data this is the lowest tier.
            /// </summary>
            public int MinLevel
            {
                get
                {
                    try
                    {
                        return data[0].minComboLv;
                    }
                    catch
                    {
                        // ignored
                    }

                    return 0;
                }
            }

            public int MaxLevel
            {
                get
                {
                    try
                    {
                        return data[data.Count - 1].minComboLv;
                    }
                    catch
                    {
                        // ignored
                    }

                    return 0;
                }
            }

            public float GetCooldown(int combo)
            {
                return cooldown.Evaluate(combo);
            }

            /// <summary>
            /// Clamps the level between the first and last thresholds, then returns the highest
            /// entry it reaches; e.g. thresholds 0, 5 and 10 map level 7 to the 5 entry and 12 to
            /// the 10 entry. There is no catch here, so an empty or null list throws.
            /// </summary>
            public Data GetData(int comboLevel)
            {
                comboLevel = Mathf.Clamp(comboLevel, data[0].minComboLv, data[data.Count - 1].minComboLv);
                for (int i = data.Count - 1; i >= 0; i--)
                {
                    if (comboLevel >= data[i].minComboLv)
                        return data[i];
                }

                return new Data();
            }


            [Serializable]
            public struct Data
            {
                public string caption;
                public int minComboLv;
                public Color color;
                public bool isShaking;
                public int bonusMoney;
                public float bonusMood;
            }

            [Serializable]
            public struct OverloadSettings
            {
                public int interval;
                [Tooltip("will be multiplied by level's combo")]
                public int extraMoney;
                [Tooltip("will be multiplied by level's combo")]
                public float extraMood;
            }
        }

        [Serializable]
        public struct ScoreSettings
        {
            [Tooltip("timeMoney = timeInHour * (timeBonus/100) * scoreMoney")] [Range(0, 100)]
            public float timeBonus;

            [Tooltip("comboMoney = highestCombo * (comboBonus/100) * scoreMoney")] [Range(0, 100)]
            public float comboBonus;

            public List<ScoreTag> tags;

            /// <summary>
            /// List.Find returns the first tag whose minScore the score reaches, so tags must run
            /// from highest minScore to lowest; with no match, or a null list, the default ScoreTag
            /// comes back.
            /// </summary>
            public ScoreTag GetTag(int score)
            {
                try
                {
                    return tags.Find(x => score >= x.minScore);
                }
                catch
                {
                    // ignored
                }

                return new ScoreTag();
            }
        }

        [Serializable]
        public struct DemoSettings
        {
            [Sirenix.OdinInspector.ValueDropdown("DropdownVal")] public string maxStageID;
            public int maxApartment;

            /// <summary>
            /// Lists every apartment from ApartmentSettings by display name, paired with its
            /// position in that list.
            /// </summary>
            ValueDropdownList<int> DropdownVal
            {
                get
                {
                    ValueDropdownList<int> val = new ValueDropdownList<int>();
                    foreach (var apartment in ApartmentSettings.Instance.data)
                        val.Add(apartment.displayName, val.Count);

                    return val;
                }
            }
        }

        [Serializable]
        public class TestModeSettings
        {
            [SerializeField] int m_day;
            [SerializeField] int m_month;
            [SerializeField] int m_year;

            [SerializeField] string m_availableMessage;
            [SerializeField] string m_expiredMessage;

            public string AvailableMessage => m_availableMessage;
            public string ExpiredMessage => m_expiredMessage;

            /// <summary>
            /// The build stays playable through the last second of the configured local date; an
            /// impossible day, month or year makes the DateTime constructor throw.
            /// </summary>
            public bool CanPlay()
            {
                var expirationDate = new DateTime(m_year, m_month, m_day, 23, 59, 59);
                return DateTime.Now <= expirationDate;
            }
        }

        [Serializable]
        public struct BruteAnswerSettings
        {
            public int minClicks;
            public float cooldown;
            public float moodPenalty;
        }

        [Serializable]
        public struct ScoreTag
        {
            public int minScore;
            public string tag;
            public Color color;
        }

        [Serializable]
        public struct StaminaSettings
        {
            public float smallCost;

            public float mediumCost;
        }

        [Serializable]
        public struct TimeSettings
        {
            public float tickInSecond;
            public int minutePerTick;
        }

        // getter
        public static GameplaySettings Instance
        {
            // Loads the "GameplaySettings" asset from a Resources folder on first access and
            // caches it; Unity's null check also reloads it if the cached asset was destroyed.
            get
            {
                if (m_instance == null)
                {
                    m_instance = Resources.Load<GameplaySettings>("GameplaySettings");
                }

                return m_instance;
            }
        }

        public bool EnableDemo => m_enableDemo;

        public bool EnableCheat => m_enableCheat;
        public bool EnableTestMode => m_enableTestMode;
    }
}
