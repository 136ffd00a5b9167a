/*
 * Plays office days at a set stage and checks the gameplay rules through scripted clicks and word
 * picks. It covers the day's document layout and clock, and right and wrong answers feeding
 * stamina, mood and the combo. It also covers choice-type slots, day-end scoring, pay, stage
 * advance and demotion, the pause menu, items, the low-mood break, and dragging documents. Answers
 * are given by clicking the word at a question's first word index, read from the document's
 * laid-out text. Open sends any open document back before clicking another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grammarian.Document;
using Grammarian.Gameplay;
using Grammarian.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    public class OfficeTests : HostTest
    {
        static CanvasGameplay Gameplay => Active<CanvasGameplay>();

        /// <summary>
        /// Returns the text of the index-th word in the laid-out text, which is the word the
        /// scripted word step clicks.
        /// </summary>
        static string Word(TMP_Text text, int index) => text.textInfo.wordInfo[index].GetWord();

        /// <summary>Opens the document on the desk (the open one goes back first).</summary>
        void Open(UIDocument doc)
        {
            // Clicking the dim overlay behind an open document sends it back; each step gets a
            // second before the next click.
            if (Gameplay.documents.Any(d => d.mode == UIDocument.Mode.UI)) Run("click dimUI", "wait 1");
            Run("click " + doc.name, "wait 1");
        }

        [Fact]
        public void TheDayLaysOutTheStageDocumentsAndRunsTheClock()
        {
            ToOffice("1.1");
            // Gets the bounds for how many normal documents a day at stage index 0 may hold.
            GameplaySettings.Instance.document.GetMinMaxDocument(0, out int min, out int max);
            var normal = Gameplay.documents.Where(d => d.uiType == UIDocument.UIType.Normal).ToList();
            Assert.InRange(normal.Count, min, max);
            // Every normal document carries the briefing id expected for this stage.
            Assert.All(normal, d => Assert.Equal(101, d.Document.briefingIntID));
            Assert.Single(Gameplay.documents, d => d.uiType == UIDocument.UIType.Story);
            // The list must match every document object in the scene, so none is left untracked.
            Assert.Equal(Gameplay.documents.Count, Object.FindObjectsOfType<UIDocument>().Length);
            Assert.Equal(CanvasGameplay.State.Playing, Gameplay.state);
            // Two seconds of waiting must move the game clock forward.
            System.DateTime before = Active<TimeManager>().Time;
            Run("wait 2");
            Assert.True(Active<TimeManager>().Time > before);

            Open(Gameplay.documents[0]);
            Assert.Equal(UIDocument.Mode.UI, Gameplay.documents[0].mode);
            Run("click dimUI", "wait 1");
            Assert.Equal(UIDocument.Mode.Desk, Gameplay.documents[0].mode);

            Run("click BriefingObject", "wait 1");
            // The rule book opens on the page for stage 1.1.
            Assert.Contains("briefingUI/pageviewParent/page 1.1(Clone)/text: Some words are often misspelled.", Screen());
        }

        [Fact]
        public void ClickingWrongFtwWordsCountsThemAndASecondBuildsACombo()
        {
            ToOffice("1.1");
            // Lists every question slot across the UIDocumentFTW documents as its document and the
            // word that answers it.
            var slots = Gameplay.documents.OfType<UIDocumentFTW>().SelectMany(d => d.GetQuestionInfo().Select(q => (doc: d, word: Word(d.tmpText, q.minWordID)))).ToList();
            float stamina = Active<PlayerManager>().stamina;

            Open(slots[0].doc);
            Run("word " + slots[0].word);
            Assert.Equal(1, slots[0].doc.GenerateReport().correct);
            Assert.Equal(1, Gameplay.GetComponent<ComboManager>().combo);
            // One correct pick costs the medium stamina amount.
            Assert.Equal(stamina - GameplaySettings.Instance.stamina.mediumCost, Active<PlayerManager>().stamina);

            Open(slots[1].doc);
            Run("word " + slots[1].word);
            Assert.Equal(2, Gameplay.GetComponent<ComboManager>().combo);
            // A second correct pick in a row raises the combo to 2, collecting its bonus money and
            // showing the "Nice" caption.
            Assert.Equal(GameplaySettings.Instance.combo.GetData(2).bonusMoney, Gameplay.GetComponent<ComboManager>().collectedMoney);
            Assert.Contains("comboUI/panel/captionText: Nice", Screen());

            float mood = Active<PlayerManager>().mood;
            // Word 0 counts as a wrong answer here, which drops the combo to 0.
            Run("word " + Word(slots[1].doc.tmpText, 0));
            Assert.Equal(0, Gameplay.GetComponent<ComboManager>().combo);
            // The third quick wrong click is brute answering: it costs mood and says why.
            Run("word " + Word(slots[1].doc.tmpText, 0), "word " + Word(slots[1].doc.tmpText, 0), "wait 0.1");
            Assert.Equal(mood - 0.5f, Active<PlayerManager>().mood);
            Assert.Contains("tooltipGameplay/text: ", Screen());
            // Both the combo panel and the tooltip clear within two seconds.
            Run("wait 2");
            Assert.DoesNotContain("comboUI/", Screen());
            Assert.DoesNotContain("tooltipGameplay/", Screen());
        }

        [Fact]
        public void TheComboEndsWhenItsCooldownRunsOut()
        {
            ToOffice("1.1");
            var doc = Gameplay.documents.OfType<UIDocumentFTW>().First();
            Open(doc);
            Run("word " + Word(doc.tmpText, doc.GetQuestionInfo()[0].minWordID));
            Assert.Equal(1, Gameplay.GetComponent<ComboManager>().combo);
            // Waiting half a second past the cooldown for combo 1 ends it; the invariant culture
            // keeps the decimal point parsable in the wait command.
            Run("wait " + (GameplaySettings.Instance.combo.GetCooldown(1) + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(0, Gameplay.GetComponent<ComboManager>().combo);
        }

        [Fact]
        public void ACtPickOfTheRightOptionCountsAndAWrongOneDoesNot()
        {
            ToOffice("1.1");
            var ct = Gameplay.documents.OfType<UIDocumentCT>().Single();
            Open(ct);
            var q = ct.GetQuestionInfo();
            // Opens slot 0's options by clicking its word and picks the right answer.
            Run("word " + Word(ct.tmpText, q[0].minWordID), "pick " + q[0].answerID, "wait 0.5");
            q = ct.GetQuestionInfo();
            // Slot 1 keeps its shown word; re-opening slot 0 must not write slot 0's choice into it.
            Run("word " + Word(ct.tmpText, q[1].minWordID), "pick 0", "wait 0.5", "word " + Word(ct.tmpText, q[0].minWordID), "wait 0.5");
            Assert.Equal(0, ct.GetQuestionInfo()[1].selectedOpt);
            var report = ct.GenerateReport();
            // Slot 0 right and option 0 wrong in slot 1 give one correct, one wrong and none
            // missed.
            Assert.Equal((1, 1, 0), (report.correct, report.wrong, report.missed));
            // The chosen option's text is written into the document.
            Assert.Contains(ct.GetQuestionInfo()[0].options[q[0].answerID], ct.tmpText.text);
        }

        [Fact]
        public void EndingTheDayPaysTheScoreAdvancesTheStageAndSavesThenGoesHome()
        {
            // Starting with 100 money makes the pay check at the end exact.
            ToOffice("1.1", d => d.money = 100);
            foreach (var doc in Gameplay.documents.OfType<UIDocumentFTW>())
            {
                Open(doc);
                // Answers every slot of each UIDocumentFTW document correctly.
                foreach (var q in doc.GetQuestionInfo()) Run("word " + Word(doc.tmpText, q.minWordID));
            }
            // Closes the last document, ends the day and confirms.
            Run("click dimUI", "wait 1", "click exitButton", "click yesButton", "wait 1");
            UIScore score = Active<UIScore>();
            // 4 of the day's 6 slots (the CT document is left open): 66, and a third of the intern's 40 taken off.
            Assert.Equal((66, "40", 13), (score.CurrentScore, score.baseSalaryText.text, -int.Parse(score.penaltyText.text)));
            int payment = score.TotalPayment;

            Run("click homeButton", "wait 1");
            // Dismisses up to three popups before the apartment loads.
            for (int i = 0; i < 3 && Screen().Contains("popupWindow/okButton"); i++) Run("click okButton", "wait 1");
            Run("wait 3");
            SavegameData saved = SavedGame();
            // Money ends at the starting 100 plus the score screen's total, and the stage moves
            // from 1.1 to 1.2.
            Assert.Equal(100 + payment, saved.money);
            Assert.Equal("1.2", saved.currentStage);
            Assert.StartsWith("scene Apartment1", Screen());
        }

        [Fact]
        public void AFailedDayCountsAFailureAndTheLimitDemotes()
        {
            // One earlier failure plus this empty day reaches the limit, so the stage drops from
            // 1.2 to 1.1 and the failure count resets to 0.
            ToOffice("1.2", d => d.levelsFailed = 1);
            Run("click exitButton", "click yesButton", "wait 1");
            Assert.False(Active<UIScore>().IsPassed);
            Run("click homeButton", "wait 1");
            Assert.Contains("You go back a level.", Screen());
            Run("click okButton", "wait 5");
            SavegameData saved = SavedGame();
            Assert.Equal(("1.1", 0), (saved.currentStage, saved.levelsFailed));
        }

        [Fact]
        public void ThePauseActionOpensThePauseMenuAndQuittingReachesTheMainMenu()
        {
            ToOffice("1.1");
            // After two Start actions the pause menu is showing.
            Run("action Start", "action Start");
            Assert.Contains("pauseUI/mainMenuButton", Screen());
            Run("click resumeButton");
            // Resume restarts the clock.
            Assert.True(Active<TimeManager>().enabled);
            // Cancel under the quit prompt leaves the pause menu open, so No then Resume runs the clock again.
            Run("action Start", "click mainMenuButton", "action Cancel", "click noButton", "click resumeButton");
            Assert.True(Active<TimeManager>().enabled);
            // Yes on the quit prompt leaves for the main menu and logs a level_quit event for
            // stage 1.1 in the analytics file.
            Run("action Start", "click mainMenuButton", "click yesButton", "wait 3");
            Assert.StartsWith("scene MainMenu", Screen());
            Assert.Contains("\"event\":\"level_quit\",\"level_name\":\"1.1\"", File.ReadAllText(Path.Combine(DataDir, "analytics.log")));
        }

        [Fact]
        public void TheMagnifierMarksAnUnansweredSlotAndTheHourglassSlowsTheClock()
        {
            // Starts the day with a magnifier and an hourglass in the bag.
            ToOffice("1.1", d => { d.inventories = new List<string> { "Magnifier", "Hourglass" }; d.reminderTriggers.useHint = false; });
            Run("click bagButton", "click Magnifier(Clone)", "click useButton");
            // The magnifier leaves exactly one document holding a single hint.
            Assert.Single(Gameplay.documents, d => d.GetComponent<HintManager>().Info.Count == 1);
            // One Cancel closes the hint reminder only; the bag under it stays open.
            Run("action Cancel");
            string screen = Screen();
            Assert.Equal((false, true), (screen.Contains("reminderWindow/"), screen.Contains("inventoryUI/title: Bag")));
            Run("click Hourglass(Clone)", "click useButton", "click closeButton", "wait 0.2");
            Assert.Equal(1.5f, Active<TimeManager>().TickInSecond);
            // Both items are used up and leave the bag.
            Assert.Empty(SavegameManager.Instance.data.inventories);
        }
    
        [Fact]
        public void ALowMoodRollsABreakThatMovesTheClockOn()
        {
            // At zero mood, ten seconds at the desk bring up the break window, and the clock is
            // already at 10:30 or later.
            ToOffice("1.1", d => d.mood = 0);
            Run("wait 10");
            Assert.Contains("procrastinationUI/titleTxt: ", Screen());
            Assert.True(Active<TimeManager>().Time >= TimeManager.ParseTime("10:30"));
            // Going back to work restarts the clock.
            Run("click Back to work");
            Assert.True(Active<TimeManager>().enabled);
        }

        [Fact]
        public void DraggingEveryDocumentIntoTheTrayOffersToFinishTheDay()
        {
            ToOffice("1.1");
            // Iterates a copy of the list; each drag moves a document by its x gap to the tray and
            // leaves its y alone.
            foreach (UIDocument doc in Gameplay.documents.ToList())
                Run($"drag {doc.name} {Active<DocumentTray>().transform.position.x - doc.transform.position.x} 0");
            Run("wait 1.5");
            // With every document in the tray the game offers to end the day, and declining leaves
            // the done button for later.
            Assert.Contains("Every document is finished.", Screen());
            Run("click noButton");
            Assert.Contains("button CanvasPlayer/doneButton", Screen());
        }

        [Fact]
        public void ADocumentWhoseColliderSitsOffItsPivotStopsAtTheRuleBook()
        {
            ToOffice("1.1");
            UIDocument doc = Gameplay.documents[0];
            var collider = doc.GetComponent<BoxCollider2D>();
            // Raising the collider 40 units moves its centre away from the pivot.
            collider.offset = new Vector2(0, 40);
            Bounds book = GameObject.Find("BriefingObject").GetComponent<BoxCollider2D>().bounds;
            // The drag aims the collider's centre, not the pivot, at the rule book's centre.
            Vector3 delta = book.center - collider.bounds.center;
            // Invariant formatting keeps the offsets parsable whatever the culture.
            Run(System.FormattableString.Invariant($"drag {doc.name} {delta.x} {delta.y}"));
            // The collider's top must end at or below the book's bottom edge, and the failure
            // message shows both values.
            Assert.True(collider.bounds.max.y <= book.min.y, collider.bounds.max.y + " above " + book.min.y);
        }
    }
}
