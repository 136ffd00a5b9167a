/*
 * Holds the text and icon for every popup window in one asset, loaded from Resources on first
 * access to Instance and cached. Callers fill placeholders through ReplaceMessage, which works on
 * a copy instead of the stored entries.
 */
using System;
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;

namespace Grammarian
{
    public class PopupMessageAssets : ScriptableObject
    {
        private static PopupMessageAssets m_instance;

        public static PopupMessageAssets Instance
        {
            get
            {
                // Unity's overloaded null check also catches a destroyed or unloaded asset, which
                // is then loaded again.
                if (m_instance == null)
                {
                    m_instance = Resources.Load<PopupMessageAssets>("PopupMessageAssets");
                }

                return m_instance;
            }
        }

        public PopupMessage insufficientMoney;
        public PopupMessage moveApartment;
        public PopupMessage fullInventory;
        public PopupMessage buyConfirmation;
        public PopupMessage finishOffice;
        public PopupMessage doneOffice;
        public PopupMessage timeoutOffice;
        public PopupMessage moodIncrease;
        public PopupMessage moodDecrease;
        public PopupMessage jobPromotion;
        public PopupMessage officePromotion;
        public PopupMessage levelDowngradeWarning;
        public PopupMessage levelDowngrade;
        public PopupMessage jobDemotion;
        public PopupMessage officeDemotion;
        public PopupMessage apartmentDowngrade;
        public PopupMessage exitToMainMenu;
        public PopupMessage newApartment;
        public PopupMessage sleep;
        public PopupMessage giveawaySuccess;
        public PopupMessage giveawayFailure;
        public PopupMessage demoApartmentFailure;
        public PopupMessage newGame;
        public PopupMessage feedbackEmptyFields;
        public PopupMessage feedbackSuccess;
        public PopupMessage feedbackFailure;
        public PopupMessage skipTutorial;
        public PopupMessage exitGame;
        public PopupMessage downloadAssets;
        public PopupMessage ratingStoreConfirm;
        public PopupMessage badRatingConfirm;

        [Serializable]
        public struct PopupMessage
        {
            public string title;
            public WindowPopup.IconType iconType;

            [TextArea] public string message;

            /// <summary>
            /// Replaces every occurrence of tag in the message only; title and icon are copied
            /// unchanged. Because the struct is copied and string.Replace returns a new string, the
            /// asset's own text is untouched. An empty tag makes string.Replace throw.
            /// </summary>
            public PopupMessage ReplaceMessage(string tag, string value)
            {
                return new PopupMessage
                {
                    title = title,
                    iconType = iconType,
                    message = message.Replace(tag, value)
                };
            }
        }
    }
}
