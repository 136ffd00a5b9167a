/*
 * Pairs each reminder message with the threshold that decides when it is shown, in one asset
 * loaded lazily from Resources through Instance.
 */
using System;
using UnityEngine;

namespace Grammarian
{
    public class ReminderAssets : ScriptableObject
    {
        static ReminderAssets m_reminderAssets;

        public static ReminderAssets Instance
        {
            get
            {
                // The implicit bool conversion of UnityEngine.Object is false for null or
                // destroyed objects, so this behaves like the null checks in the other asset
                // classes.
                if (!m_reminderAssets)
                {
                    m_reminderAssets = Resources.Load<ReminderAssets>("ReminderAssets");
                }

                return m_reminderAssets;
            }
        }

        public ReminderMessage whenApartmentUpgradeReady;

        public int minMoneyToUpgradeApartment;

        public ReminderMessage whenBuyFurnitureReady;

        public int minMoneyToBuyFurniture;

        public ReminderMessage aboutStaminaReplenish;

        public float playerStaminaInApartment;

        public ReminderMessage aboutMoodRecover;

        public float playerMoodInApartment;

        public ReminderMessage whenLowStaminaOccur;

        public float lowStaminaThreshold;

        public ReminderMessage whenLowMoodOccur;

        public float lowMoodThreshold;

        public ReminderMessage aboutCombo;

        public int minCombo;

        public ReminderMessage whenFirstUseHint;

        public ReminderMessage bruteAnswerOccur;

        [Serializable]
        public struct ReminderMessage
        {
            public string title;

            [TextArea] public string message;

            /// <summary>
            /// Substitutes every "[value]" in both title and message and returns a new struct; e.g.
            /// "Combo [value]!" with "5" becomes "Combo 5!", while the stored text stays unchanged.
            /// </summary>
            public ReminderMessage ReplaceValue(string value)
            {
                return new ReminderMessage()
                {
                    title = title.Replace(M_VALUE_TAG, value),
                    message = message.Replace(M_VALUE_TAG, value)
                };
            }
        }

        const string M_VALUE_TAG = "[value]";
    }
}
