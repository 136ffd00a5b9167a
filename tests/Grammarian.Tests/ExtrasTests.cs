/*
 * Drives the main menu through scripted steps and checks its extras. These are the rating prompt's
 * session count and its never-ask choice, and where low and high ratings lead. They also cover the
 * flag-gated cheat panel that writes money and stage into the save, and the test mode whose expiry
 * keeps Continue disabled. Rating state is seeded straight into PlayerPrefs before a start.
 */
using System;
using System.Reflection;
using Grammarian.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Grammarian.Tests
{
    /// <summary>The main menu's extras: rating prompt, cheat panel, test mode and the wishlist button.</summary>
    public class ExtrasTests : HostTest
    {
        const string RatingKey = "grammarian.ratingdata";


        /// <summary>
        /// The prompt counts as shown only while its ask-later button is on screen.
        /// </summary>
        bool RatingShown() => Screen().Contains("uiRating/m_askLaterButton");

        [Fact]
        public void TheRatingPromptComesAfterTheCountedSessionsAndNeverAfterNeverAsk()
        {
            // Seeded at 8, the first start shows no prompt and the second does; the next test
            // seeds 9 and sees it on the first start.
            PlayerPrefs.SetString(RatingKey, "{\"ratingCounter\":8}");
            PlayerPrefs.Save();
            Start();
            Assert.False(RatingShown());
            Start();
            Assert.True(RatingShown());

            Run("click m_neverAskButton");
            // Twelve further starts after never-ask show that the choice sticks.
            for (int i = 0; i < 12; i++)
            {
                Start();
                Assert.False(RatingShown());
            }
        }

        [Fact]
        public void ALowRatingOffersTheFeedbackFormAndAHighOneTheStore()
        {
            PlayerPrefs.SetString(RatingKey, "{\"ratingCounter\":9}");
            PlayerPrefs.Save();
            Start();
            Run("wait 1", "click star2");
            // Two stars raises a confirm popup whose yes leads to the feedback form, and the
            // stored lastRating becomes 2.
            Assert.Contains("CanvasPlayer/popupWindow/yesButton", Screen());
            Run("click yesButton");
            Assert.Contains("button CanvasMainMenu/uiFeedback/m_sendButton", Screen());
            Assert.False(RatingShown());
            Assert.Equal(2, JsonUtility.FromJson<SavegameData.RatingData>(PlayerPrefs.GetString(RatingKey)).lastRating);

            PlayerPrefs.SetString(RatingKey, "{\"ratingCounter\":9}");
            Start();
            Run("wait 1", "click star5", "click yesButton");
            // Five stars opens exactly one address, the store page.
            Assert.Equal("https://play.google.com/store", Assert.Single(Application.OpenedUrls));
        }

        [Fact]
        public void TheCheatPanelOpensOnlyWithTheFlagAndSavesMoneyAndStage()
        {
            Setting("m_enableCheat", true);
            Run("hold title 4");
            Run("type m_moneyField 999", "type m_stageField 2.1", "click cheatSaveButton");
            SavegameData saved = SavedGame();
            // Both the current stage and the unlocked briefing take the typed stage.
            Assert.Equal((999, "2.1", "2.1"), (saved.money, saved.currentStage, saved.unlockedBrief));
            Assert.Contains("m_log/m_text: ++saved++", Screen());
            // The trailing newline makes the match end at the button name, so a "(not
            // interactable)" suffix would fail it.
            Assert.Contains("button CanvasMainMenu/uiMainMenu/continueButton\n", Screen() + "\n");

            Start();
            Run("hold title 4");
            Assert.DoesNotContain("uiCheat", Screen());
        }

        [Fact]
        public void AnExpiredTestBuildKeepsContinueOffAndSaysSo()
        {
            SavegameManager.Instance.CreateNewDataFromDefault();
            SavegameManager.Instance.Save();
            Start();
            Setting("m_enableTestMode", true);
            var expiry = GameplaySettings.Instance.testMode;
            // Writing day 1, month 1 of last year into the private fields puts the expiry in the
            // past.
            foreach (var (field, value) in new[] { ("m_day", 1), ("m_month", 1), ("m_year", DateTime.Now.Year - 1) })
                expiry.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(expiry, value);
            // Reloading the menu scene makes it read the changed settings.
            SceneManager.LoadScene(GameplaySettings.Instance.mainMenuScene);
            Run("wait 1");
            string screen = Screen();
            Assert.Contains("button CanvasMainMenu/uiMainMenu/continueButton (not interactable)", screen);
            Assert.Contains("testModeTag/m_targetText: " + expiry.ExpiredMessage, screen);
        }
    }
}
