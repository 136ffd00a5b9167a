/*
 * Plays the battle that follows a promotion day. Helpers answer documents rightly by clicking the
 * word at each question's minimum word index and, for CT slots, picking the answer index. ToBattle
 * saves a stage, rewrites every AI entry in BattleSettings, loads the battle scene and waits for
 * the Playing state. Battle is looked up afresh on each use. The tests cover a win with promotion,
 * a loss with demotion, the last stage's outro and credits, the demo's end, a combo shown right
 * after a break, and the timer running out.
 */
using System.IO;
using System.Linq;
using Grammarian.Battle;
using Grammarian.Battle.Gameplay;
using Grammarian.Battle.UI;
using Grammarian.Gameplay;
using Grammarian.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Grammarian.Tests
{
    public class BattleTests : HostTest
    {
        /// <summary>
        /// Found anew on every access, so it is null until the battle scene has loaded.
        /// </summary>
        static BattleManager Battle => Active<BattleManager>();

        static string Word(TMP_Text text, int index) => text.textInfo.wordInfo[index].GetWord();

        /// <summary>Answers every slot of the office day rightly.</summary>
        void PassTheDay()
        {
            var gameplay = Active<CanvasGameplay>();
            foreach (UIDocument doc in gameplay.documents)
            {
                // A document still open in UI mode is closed with dimUI before the next one is
                // clicked.
                if (gameplay.documents.Any(d => d.mode == UIDocument.Mode.UI)) Run("click dimUI", "wait 1");
                Run("click " + doc.name, "wait 1");
                if (doc is UIDocumentFTW ftw)
                    foreach (var q in ftw.GetQuestionInfo()) Run("word " + Word(doc.tmpText, q.minWordID));
                else if (doc is UIDocumentCT ct)
                    for (int i = 0; i < ct.GetQuestionInfo().Count; i++)
                        Run("word " + Word(doc.tmpText, ct.GetQuestionInfo()[i].minWordID), "pick " + ct.GetQuestionInfo()[i].answerID, "wait 0.5");
            }
            // After the last document: close it, leave the office and confirm, then go home.
            Run("click dimUI", "wait 1", "click exitButton", "click yesButton", "wait 1", "click homeButton", "wait 1");
            // Dismisses up to three popups; the cap keeps the loop finite when no popup appears.
            for (int i = 0; i < 3 && Screen().Contains("popupWindow/okButton"); i++) Run("click popupWindow/okButton", "wait 1");
        }

        /// <summary>Opens the battle at the saved stage, with the AI at the given speed and accuracy, and waits for play.</summary>
        void ToBattle(string stage, float thinking, int accuracy)
        {
            ContinueAt(stage);
            var ai = BattleSettings.Instance.AI;
            // Each entry is rebuilt, keeping only its topicID. Setting both ends of refreshRate to
            // one value fixes the AI's thinking time. The tests pair 1000 with accuracy 0 to keep
            // the AI out of play, and 0.1 with 100 to let it answer everything.
            for (int i = 0; i < ai.Count; i++) ai[i] = new BattleSettings.AIData { topicID = ai[i].topicID, refreshRate = new Vector2(thinking, thinking), accuracy = accuracy };
            SceneManager.LoadScene(GameplaySettings.Instance.battleScene);
            WaitForPlay();
        }

        void WaitForPlay()
        {
            // Polls in 0.1 s steps for at most 100 tries, about ten seconds of game time. The
            // assert then fails here if the battle never starts.
            for (int i = 0; i < 100 && (Battle == null || Battle.state != BattleManager.State.Playing); i++) Run("wait 0.1");
            Assert.Equal(BattleManager.State.Playing, Battle.state);
        }

        /// <summary>Answers one open slot of the document rightly.</summary>
        void Answer(UIBattleDocument doc, IQuestionInfo q) =>
            Run("word " + Word(doc.tmpText, q.MinWordID), q is CTQuestionInfo ct ? "pick " + ct.answerIndex : "wait 0", "wait 0.2");

        /// <summary>Views each document in turn and answers its open slots rightly.</summary>
        void AnswerEveryDocument()
        {
            // Runs once per document but always takes the document at CurrentDocumentIndex, which
            // nextDocumentButton advances.
            for (int d = 0; d < Battle.documents.Count; d++)
            {
                UIBattleDocument doc = Battle.documents[Battle.CurrentDocumentIndex];
                foreach (IQuestionInfo q in doc.GetUnansweredQuestions()) Answer(doc, q);
                Run("click nextDocumentButton");
            }
        }

        [Fact]
        public void APromotionDayLeadsToABattleThatAFastPlayerWinsAndMovesUp()
        {
            ToOffice("1.3");
            // An after-battle board with no name plays no dialog and leaves the result screen as usual.
            Resources.Load<AW.Project>("Arcweave/Project").boards.First(b => b.realName == "Battle 1.3 done").realName = "";
            PassTheDay();
            Run("wait 3");
            Assert.StartsWith("scene " + GameplaySettings.Instance.battleScene, Screen());
            WaitForPlay();
            // The total battle time is the per-document duration times the number of documents.
            Assert.Equal(BattleSettings.Instance.durationPerDocument * Battle.documents.Count, Battle.MaxTimer);

            AnswerEveryDocument();
            Assert.True(Battle.playerScore > Battle.enemyScore);
            Run("wait 4");
            Assert.Contains("lvComplete/m_winTitle/text: You win!", Screen());
            Run("click m_continueButton", "click m_continueButton", "wait 3");
            // A win at 1.3 saves the next stage, 2.1, and loads that stage's apartment.
            Assert.Equal("2.1", SavedGame().currentStage);
            Assert.StartsWith("scene " + ApartmentSettings.Instance.GetCurrentApartmentData().sceneName, Screen());
        }

        [Fact]
        public void WhenTheAiAnswersEverythingThePlayerLosesAndIsDemoted()
        {
            ToBattle("1.3", 0.1f, 100);
            // With the AI thinking every 0.1 s, the battle ends well within sixty one-second
            // waits.
            for (int i = 0; i < 60 && Battle.state == BattleManager.State.Playing; i++) Run("wait 1");
            Assert.True(Battle.enemyScore > Battle.playerScore);
            Run("wait 4");
            Assert.Contains("lvComplete/m_loseTitle/text: You lose...", Screen());
            Assert.Contains("You drop back to level 1.1.", Screen());
            Run("click m_continueButton", "wait 3");
            Assert.Equal("1.1", SavedGame().currentStage);
            Assert.StartsWith("scene Apartment", Screen());
        }

        [Fact]
        public void WinningTheLastStageBattlePlaysTheOutroThenTheCreditsOverTheMenu()
        {
            // A thinking time of 1000 s keeps the AI idle, so the player's own answers decide the
            // battle.
            ToBattle("2.3", 1000f, 0);
            AnswerEveryDocument();
            Run("wait 4", "click m_continueButton", "wait 3");
            Assert.StartsWith("scene " + GameplaySettings.Instance.outroScene, Screen());
            Run("wait 8");
            Assert.StartsWith($"scene {GameplaySettings.Instance.mainMenuScene} (+ {GameplaySettings.Instance.creditsScene})", Screen());
        }

        [Fact]
        public void TheDemoStopsAtItsLastStageAndItsEndScreenDeletesTheSave()
        {
            ToBattle(GameplaySettings.Instance.demoSettings.maxStageID, 1000f, 0);
            // The demo is switched on after the battle has started, so the change is read when the
            // battle ends.
            Setting("m_enableDemo", true);
            AnswerEveryDocument();
            Run("wait 4", "click m_continueButton", "wait 3");
            Assert.Equal(GameplaySettings.Instance.demoSettings.maxStageID, SavedGame().currentStage);
            Assert.StartsWith("scene " + GameplaySettings.Instance.endDemoScene, Screen());

            Run("wait 3", "click menuButton", "wait 2");
            // The save file is deleted once the demo end screen's menu button is used, so the main
            // menu shows continue as not interactable.
            Assert.False(File.Exists(Path.Combine(DataDir, "savegame.json")));
            Assert.Contains("button CanvasMainMenu/uiMainMenu/continueButton (not interactable)", Screen());
            Run("click wishlistButton");
            // The wishlist click must open exactly one URL: the demoURL of the ButtonWishlist,
            // found including inactive objects.
            Assert.Equal(Object.FindObjectOfType<ButtonWishlist>(true).demoURL, Assert.Single(Application.OpenedUrls));
        }

        [Fact]
        public void AComboRisingRightAfterABreakStaysOnScreen()
        {
            ToBattle("1.3", 1000f, 0);
            // The first level shows at a combo of one, so one answer raises the panel.
            var levels = GameplaySettings.Instance.combo.data;
            // The first combo level is copied out, given minComboLv 1 and written back into the
            // list.
            GameplaySettings.ComboSettings.Data first = levels[0];
            first.minComboLv = 1;
            levels[0] = first;
            void AnswerOne()
            {
                while (Battle.documents[Battle.CurrentDocumentIndex].GetUnansweredQuestions().Count == 0) Run("click nextDocumentButton");
                UIBattleDocument doc = Battle.documents[Battle.CurrentDocumentIndex];
                Answer(doc, doc.GetUnansweredQuestions()[0]);
            }
            AnswerOne();
            // Clicking word 0 here breaks the combo, which the check for combo 0 confirms.
            Run("word " + Word(Battle.documents[Battle.CurrentDocumentIndex].tmpText, 0));
            Assert.Equal(0, Battle.ComboManager.combo);
            AnswerOne();
            // The next right answer starts a new combo of one, and the panel must still be on
            // screen 1.9 s later.
            Run("wait 1.9");
            Assert.Contains("comboUI/panel/", Screen());
        }

        [Fact]
        public void TheBattleEndsWhenItsTimerRunsOut()
        {
            ToBattle("1.3", 1000f, 0);
            float max = Battle.MaxTimer;
            // Waits until 2 s before the end. The invariant culture keeps the decimal point a dot
            // in the command.
            Run("wait " + (max - 2).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(BattleManager.State.Playing, Battle.state);
            // The range allows for frame steps during the wait.
            Assert.InRange(Battle.RemainingTime, 1f, 3f);
            Run("wait 3");
            Assert.Equal(BattleManager.State.GameOver, Battle.state);
            // The remaining time stops at zero and does not go below it.
            Assert.Equal(0f, Battle.RemainingTime);
        }
    }
}
