/*
 * Runs the game against a StandIn.Server started on a free loopback port for each test instance,
 * with Server pointing the game at it. The tests cover the document offer and download, a refused
 * login, the end-of-day score post and the rank shown in the review, feedback that is sent or
 * refused, a grammar-error report, and the editor tool's login and download. Some tests change the
 * server's Settings between steps. The server compares against these on every request, so a change
 * takes effect on the next call.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Grammarian.Brirelin;
using Grammarian.Document;
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    /// <summary>The game against the stand-in backend (stubs/Server), started on a free port.</summary>
    public class BackendTests : HostTest
    {
        /// <summary>
        /// A field initializer, and xunit makes a new class instance for each test, so no two tests
        /// share scores, tokens or feedback.
        /// </summary>
        readonly StandIn.Server m_server = StartServer();

        /// <summary>
        /// Overrides the address the game is given, so its HTTP calls reach this instance's server.
        /// </summary>
        protected override string Server => m_server.Address;

        static StandIn.Server StartServer()
        {
            // Binding port 0 makes the OS choose an unused port. The probe is stopped so that the
            // server's HttpListener can bind that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StandIn.Server(port);
            server.Start();
            return server;
        }

        [Fact]
        public void TheMainMenuOffersTheNewerDocumentsAndDownloadsThemOnYes()
        {
            Run("wait 1");
            Assert.Contains("New documents are available.", Screen());
            Run("click yesButton", "wait 7");
            // The version 2 and the ids expected are those of the JSON that the server serves from
            // its data folder. The asset lists checked next show that the download also replaced
            // the DocumentAssets documents.
            var written = JsonUtility.FromJson<GDocumentContainer>(File.ReadAllText(Path.Combine(DataDir, "documents", "documents.json")));
            Assert.Equal(2f, written.version);
            var assets = Resources.Load<DocumentAssets>("DocumentAssets");
            Assert.Equal(new[] { "1101", "1102", "1201" }, assets.ftwDocuments.Select(d => d.documentID));
            Assert.Equal(new[] { "2101", "2201" }, assets.ctDocuments.Select(d => d.documentID));
            Assert.Contains("versionText: version 1.0|2", Screen());

            // After a restart the offer is gone, because the saved documents now have the newer
            // version.
            Start();
            Run("wait 1");
            Assert.DoesNotContain("New documents are available.", Screen());
        }

        [Fact]
        public void AWrongPasswordLeavesThePlayerLoggedOutWithNoOffer()
        {
            // A login refused after Yes to the offer closes the download panel.
            Run("wait 1");
            // Login compares the posted password with Settings.password, so the next login gets
            // 401 and the message for a wrong user name or password.
            m_server.Settings.password = "another";
            Run("click yesButton", "wait 7");
            Assert.DoesNotContain("Downloading documents...", Screen());

            Start();
            Run("wait 1");
            Assert.False(Active<RuntimeBrirelinAPI>().IsLoggedIn);
            // The logged status is the server's 401 for the refused login; with no token the
            // player is not logged in and no offer appears.
            Assert.Contains("[log] (login) status: 401-unauthorized", Log);
            Assert.DoesNotContain("New documents are available.", Screen());
        }

        /// <summary>A day at stage 1.1 with one slot answered, ended early.</summary>
        CanvasGameplay EndADay()
        {
            ToOffice("1.1");
            var gameplay = Active<CanvasGameplay>();
            var doc = gameplay.documents.OfType<UIDocumentFTW>().First();
            // Opens the first FTW document, clicks the word at its first question's minWordID to
            // answer that slot, then closes the document and ends the day with exit and yes.
            Run("click " + doc.name, "wait 1", "word " + doc.tmpText.textInfo.wordInfo[doc.GetQuestionInfo()[0].minWordID].GetWord(), "click dimUI", "wait 1");
            Run("click exitButton", "click yesButton", "wait 1");
            return gameplay;
        }

        [Fact]
        public void TheEndOfDayPostsEachDocumentScoreAndTheReviewShowsItsRank()
        {
            var gameplay = EndADay();
            var board = Active<RuntimeLeaderboardAPI>();
            // The server answers every level sent in levelScore, so a successful post gives one
            // rank entry per document.
            Assert.False(board.IsError);
            Assert.Equal(gameplay.documents.Count, board.LeaderboardData.Count);

            Run("click reviewButton", "wait 1");
            var page = Active<UIReviewDocument>();
            var rank = board.GetRankData(page.Document.documentType, page.Document.documentID).Value;
            // The server ranks a score as 1 plus the number of higher scores kept for its level,
            // over the number kept. A fresh server holds only this post, so the rank is 1/1.
            Assert.Equal((1, 1), (rank.rank, rank.totalPlayers));
            // The review text follows the percentage the game derives from the rank, so either of
            // the two texts is accepted.
            Assert.Contains(rank.percentage >= 100 ? "m_reviewText: Nobody did better!" : "m_reviewText: You did better than 0% of players.", Screen());
        }

        [Fact]
        public void FeedbackRefusesEmptyFieldsThenReachesTheServer()
        {
            Run("wait 1", "click noButton", "click feedbackButton", "type m_nameInputField Budi", "click m_sendButton");
            Assert.Contains("Please fill in every field.", Screen());
            // The form stops on empty fields before any request, so the server has kept nothing.
            Assert.Empty(m_server.Feedback);

            Run("click okButton", "type m_emailInputField budi@example.com", "type m_subjectInputField Typo", "type m_descriptionInputField A word is wrong.", "click m_sendButton", "wait 0.5");
            Assert.Contains("Your feedback was sent.", Screen());
            // The server keeps each body exactly as posted, so the subject typed here must appear
            // as the post's title field.
            Assert.Contains("\"title\":\"Typo\"", Assert.Single(m_server.Feedback));
        }

        [Fact]
        public void AReviewPageReportsAGrammarErrorUnderItsOwnSubject()
        {
            EndADay();
            Run("click reviewButton", "wait 1");
            var page = Active<UIReviewDocument>();
            Run("click reportButton", "wait 0.2", "type m_nameInputField Budi", "type m_emailInputField budi@example.com", "type m_descriptionInputField This one is right.", "click m_sendButton", "wait 0.5");
            Assert.Contains("Your feedback was sent.", Screen());
            string post = Assert.Single(m_server.Feedback);
            Assert.Contains("\"bucketId\":\"grammaticalerror\"", post);
            // The title joins the reviewed document's type, briefing id and id, so the report
            // names the exact page.
            Assert.Contains($"\"title\":\"GrammarError[{page.Document.documentType}_{page.Document.briefingID}_{page.Document.documentID}]\"", post);
        }

        [Fact]
        public void FeedbackTheServerRefusesShowsTheFailureAndKeepsTheForm()
        {
            // The server checks the Api-key header against this value, so every feedback post now
            // gets 401 and nothing is kept.
            m_server.Settings.feedbackApiKey = "another";
            Run("wait 1", "click noButton", "click feedbackButton", "type m_nameInputField Budi", "type m_emailInputField budi@example.com", "type m_subjectInputField Typo", "type m_descriptionInputField A word is wrong.", "click m_sendButton", "wait 0.5");
            Assert.Contains("Your feedback could not be sent.", Screen());
            Run("click okButton");
            Assert.Contains("button CanvasMainMenu/uiFeedback/m_sendButton", Screen());
            Assert.Empty(m_server.Feedback);
            // Cancel closes the form that the failure left open.
            Run("action Cancel", "wait 0.2");
            Assert.DoesNotContain("uiFeedback", Screen());
        }

        [Fact]
        public void TheEditorToolLogsInAndWritesTheDownloadedDocuments()
        {
            string before = Directory.GetCurrentDirectory();
            // The editor calls run with DataDir as the current directory. The previous directory
            // is restored in finally, so later tests are not affected.
            Directory.SetCurrentDirectory(DataDir);
            try
            {
                Start(editor: true);
                // The first download returns false because document requests need an
                // X-Authorization token that login has issued, and no login has happened yet.
                Assert.Equal("= false", Run("call EditorBrirelinAPI.DownloadDocuments").Trim());
                Assert.Equal("= true", Run("call EditorBrirelinAPI.Login").Trim());
                Assert.Equal("= true", Run("call EditorBrirelinAPI.DownloadDocuments").Trim());
                var container = Resources.Load<EditorBrirelinAPI>("EditorBrirelinAPI").GetDocument();
                Assert.Equal(2f, container.version);
                Assert.Equal(new[] { "3101", "4201" }, container.storyDocuments.Select(d => d.documentID));
                Assert.Equal(new[] { "5201", "6201" }, container.consequentialDocuments.Select(d => d.documentID));
            }
            finally { Directory.SetCurrentDirectory(before); }
        }

        public override void Dispose()
        {
            // The game side is shut down first, then the server's listener is closed.
            base.Dispose();
            m_server.Dispose();
        }
    }
}
