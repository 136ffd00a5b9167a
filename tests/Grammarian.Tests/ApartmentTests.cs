/*
 * Drives the apartment scenes through script commands. Each test saves a stage with ContinueAt,
 * and may first edit the save data or the loaded Arcweave project. It then runs clicks and waits,
 * and checks the screen dump, the save data and the active components. The tests cover the evening
 * dialog and its unlock panels, a dialog step with empty text, sleeping with furniture effects and
 * a giveaway, and the commute with and without the fare.
 */
using System;
using System.Linq;
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    public class ApartmentTests : HostTest
    {
        [Fact]
        public void EveningOpensWithTheStageDialogAndShowsTheSavedFurniture()
        {
            // Only the TV is slotted here, so the coffee maker in the expected furniture list
            // comes from the save that ContinueAt builds for stage 1.2.
            ContinueAt("1.2", d => Slot(d, Furniture.Category.TV, 1), keepDialogs: true);
            Run("wait 2");
            string screen = Screen();
            Assert.Contains("dialogUI/leftNameObject/name: Friend", screen);
            Assert.Contains("dialogUI/dialogText: So, how is the new job?", screen);
            Assert.Contains("option2/label: I'm tired.", screen);
            Assert.Equal("CoffeMaker1,TV1", ActiveFurniture());

            Run("click I'm tired.", "wait 1", "click nextButton", "wait 2");
            Assert.Contains("You got a Music player!", Screen());
            Assert.True(SavegameManager.Instance.data.dialogData.Single(b => b.boardName == "Evening 1.2").isTriggered);
            // The clock is read while the unlock panels are still open, so the later NotEqual
            // shows that game time went on after they closed.
            string clock = Active<TimeManager>().time;
            // The HUD stays hidden in the gap between two unlock panels.
            Run("click m_okButton", "wait 0.5");
            string gap = Screen();
            Assert.DoesNotContain("CanvasPlayer/bagButton", gap);
            Assert.DoesNotContain("Music player", gap);
            // The second m_okButton closes the second unlock panel; Chocolate in the inventories
            // shows that its item was granted too.
            Run("wait 1.5", "click m_okButton", "wait 2");
            Assert.Contains("Chocolate", SavegameManager.Instance.data.inventories);
            Assert.NotEqual(clock, Active<TimeManager>().time);
        }

        [Fact]
        public void AStepWithNoTextOffersItsChoicesAndAnUnnamedMorningBoardLeadsToTheCommute()
        {
            ContinueAt("1.2", keepDialogs: true, booted: () =>
            {
                AW.Board[] boards = Resources.Load<AW.Project>("Arcweave/Project").boards;
                // Both edits test empty cases: an element with empty content must still offer its
                // choices (checked by the option label below), and a morning board with an empty
                // realName must still lead to the commute screen.
                boards.Single(b => b.realName == "Evening 1.2").elements.Single(e => e.id == "evening-12-1").content = "";
                boards.Single(b => b.realName == "Morning 1.2").realName = "";
            });
            Run("wait 2");
            Assert.Contains("option2/label: I'm tired.", Screen());
            Run("click I'm tired.", "wait 1", "click nextButton", "wait 3");
            // The number of unlock panels is not fixed here, so panels are dismissed while a
            // UIUnlockInventory is active; the cap of five keeps the loop finite.
            for (int i = 0; i < 5 && Active<UIUnlockInventory>() != null; i++) Run("click m_okButton", "wait 1.5");
            Run("click sleepButton", "click yesButton", "wait 5");
            Assert.Contains("Rental Bike", Screen());
        }

        [Fact]
        public void SleepAppliesFurnitureEffectsAndTheGiveawayOnceItsDaysAreReached()
        {
            ContinueAt("1.1", d =>
            {
                Slot(d, Furniture.Category.Bed, 1);
                Slot(d, Furniture.Category.TV, 1);
                d.stamina = 50;
                d.mood = 2;
                // A giveaway with days = 1 falls due on this sleep, so the asserts expect its days
                // at 0, one Coffee in the inventories and a message naming the coffee maker.
                d.furnitureData.giveaways[0] = new SavegameData.FurnitureGiveaway { furnitureCategory = Furniture.Category.CoffeMaker, days = 1 };
            });
            Run("click sleepButton", "click yesButton");
            // Stamina going from 50 to 70 and mood from 2 to 2.5 are the totals expected with the
            // bed and the TV slotted; the test checks only the sums, not which piece gives which.
            Assert.Equal((70f, 2.5f), (Active<PlayerManager>().stamina, Active<PlayerManager>().mood));
            Assert.Equal(new[] { "Coffee" }, SavegameManager.Instance.data.inventories);
            Assert.Equal(0, SavegameManager.Instance.data.furnitureData.giveaways[0].days);
            Assert.Contains("Your Drip coffee maker gave you Coffee.", Screen());

            Run("click okButton", "wait 5");
            // After okButton and five seconds the morning begins at hour 7 and shows the commute
            // choice.
            Assert.Equal(7, Active<TimeManager>().Time.Hour);
            Assert.Contains("Rental Bike", Screen());
        }

        [Fact]
        public void CommuteChargesItsCostsSetsTheArrivalAndOpensTheOffice()
        {
            ContinueAt("1.1", d => { d.stamina = 50; d.mood = 2; });
            Run("click sleepButton", "click yesButton", "wait 5", "click Rental Bike", "click workButton", "wait 2.5");
            // Mood is rounded to two places because float steps from 2 need not give exactly 2.2;
            // stamina 50 becoming 45 and money ending at 95 are the charges expected for the bike.
            Assert.Equal((45f, 2.2f, 95), (Active<PlayerManager>().stamina, (float)Math.Round(Active<PlayerManager>().mood, 2), SavegameManager.Instance.data.money));
            Assert.Equal(TimeManager.ParseTime("9:00"), CanvasGameplay.TransportArrival);
            Run("wait 3");
            Assert.StartsWith("scene Office1", Screen());
        }

        [Fact]
        public void CommuteWithoutTheFareIsRefused()
        {
            // With money at 2 the fare cannot be paid, so the refusal message shows and the scene
            // is still Apartment1 after the wait.
            ContinueAt("1.1", d => d.money = 2);
            Run("click sleepButton", "click yesButton", "wait 5", "click Rental Bike", "click workButton");
            Assert.Contains("You don't have enough money for this.", Screen());
            Run("wait 3");
            Assert.StartsWith("scene Apartment1", Screen());
        }
    }
}
