/*
 * Runs the authors' editor tools through the test host and checks their results: the document
 * render check, the name-seeded avatar generator and the font width generator. The constructor
 * switches the working folder to the data folder before starting the host, and Dispose switches it
 * back, so relative tool files resolve there. Each test loads a scene, then drives the tools with
 * host commands before checking the state and files they leave.
 */
using System.IO;
using System.Linq;
using Grammarian.Debugger;
using Grammarian.Document;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    /// <summary>The authors' tools, run as in the editor (files relative to the working folder, here the data folder).</summary>
    public class ToolsTests : HostTest
    {
        /// <summary>
        /// The initializer runs before the constructor body, so this holds the folder from before
        /// the switch to the data folder.
        /// </summary>
        readonly string m_cwd = Directory.GetCurrentDirectory();

        public ToolsTests()
        {
            // Switched before Start so the editor host resolves relative files against the data
            // folder.
            Directory.SetCurrentDirectory(DataDir);
            Start(editor: true);
        }

        public override void Dispose()
        {
            // Restored before base.Dispose so later tests start in the same folder.
            Directory.SetCurrentDirectory(m_cwd);
            base.Dispose();
        }

        [Fact]
        public void TheRenderCheckPassesTheShippedDocumentsAndLogsOneWhoseWordsMissTheirSlots()
        {
            var assets = Resources.Load<DocumentAssets>("DocumentAssets");
            // The JSON round trip builds a separate copy, so the edits below leave the first
            // shipped document unchanged.
            GDocument tabbed = JsonUtility.FromJson<GDocument>(JsonUtility.ToJson(assets.ftwDocuments[0]));
            tabbed.documentID = "tabbed";
            // A tab splits words for the text layout but not for the document reader.
            tabbed.cleanedMessage = tabbed.cleanedMessage.Remove(tabbed.cleanedMessage.IndexOf(' '), 1).Insert(tabbed.cleanedMessage.IndexOf(' '), "\t");
            assets.ftwDocuments.Add(tabbed);

            string log = Path.Combine(DataDir, "DocDebugger", "error_log.json");
            Run("call SceneManager.LoadScene DocDebugger");
            // Polls once per waited second, giving up after 120 tries; a missing log then fails at
            // the read below.
            for (int i = 0; i < 120 && !File.Exists(log); i++) Run("wait 1");
            var errors = JsonUtility.FromJson<DocDebugger.ErrorLog>(File.ReadAllText(log)).errorData;
            // Only the tabbed copy may be logged, so every shipped document must pass.
            Assert.Equal("tabbed", Assert.Single(errors).documentID);
        }

        [Fact]
        public void ANameSeedGivesTheSameAvatarAndKeepsTheRandomSequence()
        {
            Run("call SceneManager.LoadScene AuthorTools", "wait 0.5");
            var avatar = Active<AvaTest>();
            Random.State before = Random.state;
            Run("call AvaTest.GenerateAvatar");
            var first = (avatar.avaBg.sprite.name, avatar.avaPortrait.sprite.name, avatar.avaPortrait.transform.localScale.x);
            // The generator must leave the random seed as it found it.
            Assert.Equal(before.seed, Random.state.seed);
            Run("call AvaTest.GenerateAvatar");
            Assert.Equal(first, (avatar.avaBg.sprite.name, avatar.avaPortrait.sprite.name, avatar.avaPortrait.transform.localScale.x));
            Assert.StartsWith("Avatars/Female", first.Item2);
        }

        [Fact]
        public void TheFontGeneratorMeasuresEveryCharacterForTheDropdownWidths()
        {
            Run("call SceneManager.LoadScene AuthorTools", "wait 0.5");
            var fonts = Resources.Load<FontAssets>("FontAssets");
            fonts.GetWidth("is", 40); // measures with the shipped widths first
            Run("call FontAssetsGenerator.ClearCharacters", "call FontAssetsGenerator.Generate");
            Assert.Equal((40f, 95), (fonts.fontSize, fonts.items.Count));
            Assert.Equal(20f, fonts.items.First(i => i.character == 'i').width);
            // The regenerated widths now replace the shipped ones, compared to three decimal
            // places.
            Assert.Equal(44f, fonts.GetWidth("is", 40), 3);
        }
    }
}
