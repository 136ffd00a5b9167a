/*
 * Checks DocumentReader on plain-text documents, consequential documents and exported JSON
 * containers, and TextUtility's word split on a broken tag. Read writes the header and content to
 * a file under DataDir and reads it back. The id therefore comes from the file name, and the
 * header supplies briefing 1.2, a recipient and a gender.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Grammarian.Brirelin;
using Grammarian.Document;
using Xunit;

namespace Grammarian.Tests
{
    public class DocumentImportTests : EngineTest
    {
        /// <summary>
        /// {0} receives the document type. Briefing 1.2 is expected as 102, and the To value keeps
        /// the space after its colon.
        /// </summary>
        const string Header = "{0}\nBriefing:1.2\nTo: Sales\nFrom: Boss\nGender:female\nSubject: Memo\nInstruction: Find the wrong words\n";

        GDocument Read(string type, string content)
        {
            string file = Path.Combine(DataDir, "doc_7.txt");
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(file, string.Format(Header, type) + "---Content---\n" + content);
            // The file path is passed along with the text, and the id doc_7 expected below is that
            // file's name without its extension.
            return DocumentReader.ReadDocument(File.ReadAllText(file), file);
        }

        [Fact]
        public void ReadsFtwAndCtDocumentsFromTextFiles()
        {
            GDocument ftw = Read("FTW", "We [recieve] your [leter] today.");
            Assert.Equal(DocumentType.FTW, ftw.documentType);
            Assert.Equal("doc_7", ftw.documentID);
            Assert.Equal(102, ftw.briefingIntID);
            Assert.Equal(Gender.Female, ftw.gender);
            Assert.Equal(" Sales", ftw.to);
            // Each bracket becomes its index in order, and its inner text becomes that slot's
            // option.
            Assert.Equal("We [0] your [1] today.\n", ftw.cleanedMessage);
            Assert.Equal(new[] { "recieve", "leter" }, ftw.options.Select(o => o.texts.Single()));

            GDocument ct = Read("CT", "We [are|is|am] happy.");
            Assert.Equal(DocumentType.CT, ct.documentType);
            Assert.Equal(new[] { "are", "is", "am" }, ct.options[0].texts);
        }

        [Fact]
        public void RefusesUnmatchedBracketsAndWrongOptionCounts()
        {
            Assert.Null(Read("FTW", "We [recieve your letter."));
            // A CT slot with one option is refused, and so is an FTW slot with two. Refusal
            // returns null and logs the reason.
            Assert.Null(Read("CT", "We [are] happy."));
            Assert.Contains(Log, l => l.Contains("A CT document should has multiple options"));
            Assert.Null(Read("FTW", "We [are|is] happy."));
            Assert.Contains(Log, l => l.Contains("An FTW document should has only 1 option"));

            // A half-typed tag stays as text instead of hanging the word split.
            var split = Task.Run(() => TextUtility.GetWords("We <color=#f00 read"));
            Assert.True(split.Wait(5000));
            Assert.Equal(new[] { "We", "color", "f00", "read" }, split.Result);
        }

        [Fact]
        public void ReadsConsequentialDocumentWithBothOutcomes()
        {
            string text = string.Format(Header, "CT") + "Passing_Grade:75\n---Content---\nThey [were|was] late.\n---Passed---\nTitle:Deal signed\nImage:deal\nThe client signed.\n---Failed---\nTitle:Deal lost\nImage:lost\nThe client left.";
            CGDocument doc = DocumentReader.ReadConsequentialDocument(text, "cons_1.txt");
            Assert.Equal(75f, doc.passingGrade);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Indonesian writes decimals with a comma, so reading 7.5 under it shows that the
                // grade is parsed without the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("id-ID");
                Assert.Equal(7.5f, DocumentReader.ReadConsequentialDocument(text.Replace(":75", ":7.5"), "cons_4.txt").passingGrade);
            }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal("They [0] late.\n", doc.cleanedMessage);
            Assert.Equal("Deal signed", doc.passedConsequence.title);
            Assert.Equal("lost", doc.failedConsequence.imageID);
            Assert.Equal("The client left.\n", doc.failedConsequence.content);

            // A consequential document whose failed section has another heading is refused as a
            // whole.
            Assert.Null(DocumentReader.ReadConsequentialDocument(text.Replace("---Failed---", "---Lost---"), "cons_2.txt"));

            // CRLF files read the same as LF ones.
            Assert.Equal("Deal signed", DocumentReader.ReadConsequentialDocument(text.Replace("\n", "\r\n"), "cons_3.txt").passedConsequence.title);
            // The header's Gender line is also read the same with CRLF endings.
            Assert.Equal(Gender.Female, DocumentReader.ReadDocument(string.Format(Header, "FTW").Replace("\n", "\r\n") + "---Content---\r\nWe [recieve] it.", "doc_8.txt").gender);
        }

        [Fact]
        public void ConvertContainerKeepsValidRecordsInOrder()
        {
            // Local builders for chapter 2.1 records; Cons fills both outcomes, so its records are
            // complete.
            ADocument Doc(int id, string text) => new ADocument { id = id, chapter = "2.1", gender = "Male", text = text };
            ACDocument Cons(int id, string text) => new ACDocument { id = id, chapter = "2.1", text = text, passing_grade = 50,
                passed_consequence_title = "Won", passed_consequence_image = "won", passed_consequence_content = "Yes.",
                failed_consequence_title = "Lost", failed_consequence_image = "lost", failed_consequence_content = "No." };
            // Only valid records are kept. Doc 2 has two options but is FTW, doc 6 lacks both
            // outcomes, and doc 8 has a single option but is CT. The empty FTW consequential list
            // adds nothing.
            GDocumentContainer c = DocumentReader.ConvertContainer(
                new FTWContainer { ftw_export = new[] { Doc(1, "a [b] c"), Doc(2, "a [b|c] d") } },
                new CTContainer { cloze_export = new[] { Doc(3, "a [b|c] d") } },
                new FTWChainContainer { ftw_chain_export = new[] { Doc(4, "x [y] z") } },
                new CTChainContainer { cloze_chain_export = new[] { Doc(5, "x [y|w] z") } },
                new FTWConsequentialContainer { ftw_consequential_export = new ACDocument[0] },
                new CTConsequentialContainer { cloze_consequential_export = new[] { new ACDocument { id = 6, chapter = "2.1", text = "p [q|r]", passing_grade = 50 }, Cons(7, "p [q|r]"), Cons(8, "p [q]") } },
                3.5f);

            Assert.Equal(3.5f, c.version);
            Assert.Equal(new[] { "1" }, c.ftwDocuments.Select(d => d.documentID));
            // Chapter 2.1 becomes briefing id 201, just as 1.2 became 102 above.
            Assert.Equal(201, c.ctDocuments.Single().briefingIntID);
            // Chain records of both types go into storyDocuments, with the FTW ones first.
            Assert.Equal(new[] { "4", "5" }, c.storyDocuments.Select(d => d.documentID));
            Assert.Equal(new[] { "7" }, c.consequentialDocuments.Select(d => d.documentID));
        }
    }
}
