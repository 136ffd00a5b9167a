/*
 * Turns game documents into GDocument and CGDocument objects, either by parsing a text source
 * whose first lines hold fixed-prefix headers followed by a message, or by copying the fields of
 * exported Brirelin records. Both paths then handle the message the same way: GetCleanedMessage
 * numbers each bracketed slot, ReadOptions splits each slot's '|'-separated choices into a
 * GOption, and ValidateDocument checks the brackets and the option count for the document type.
 * Consequential documents also carry a passing grade and a passed and a failed consequence, which
 * ValidateConsequentialDocument requires to be complete. Exceptions caught by the public readers
 * and failed validations are logged through Debug.LogError and yield null, and ConvertContainer
 * leaves those nulls out when it fills a GDocumentContainer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Grammarian.Document
{
    public static class DocumentReader
    {
        /// <summary>
        /// Header line indices. The line after INSTRUCTION is the content tag, so content starts at
        /// line 8; a consequential document puts its passing grade there and starts one line later.
        /// </summary>
        public enum LineContent
        {
            DOC_TYPE = 0,
            BRIEFING_ID = 1,
            TO = 2,
            FROM = 3,
            GENDER = 4,
            SUBJECT = 5,
            INSTRUCTION = 6,
            PASSING_GRADE = 7
        }

        /// <summary>
        /// Parses a plain document from text, taking header values from the fixed line positions in
        /// LineContent and the message from M_CONTENT_STARTING_LINE through the last line. Any
        /// exception is caught, logged with the file path and turned into a null result, as is a
        /// failed validation. Such exceptions include a header line shorter than its prefix and a
        /// source with too few lines.
        /// </summary>
        public static GDocument ReadDocument(string source, string filePath)
        {
            try
            {
                GDocument doc = new GDocument();

                // Either line ending is accepted; a source that ends with a line break leaves an
                // empty last element.
                string[] lines = source.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                doc.documentType = GetDocumentType(lines[(int)LineContent.DOC_TYPE]);

                // The ID is the file name without folder or extension, so "docs/A12.txt" gives
                // "A12".
                doc.documentID = GetDocumentID(filePath);

                doc.briefingID = GetBriefingID(lines[(int)LineContent.BRIEFING_ID]);
                doc.briefingIntID = StageInfo.Instance.GetIntID(doc.briefingID);

                doc.to = GetTo(lines[(int)LineContent.TO]);

                doc.from = GetFrom(lines[(int)LineContent.FROM]);

                doc.gender = GetGender(lines[(int)LineContent.GENDER]);

                doc.subject = GetSubject(lines[(int)LineContent.SUBJECT]);

                doc.instruction = GetInstruction(lines[(int)LineContent.INSTRUCTION]);

                // The message runs to the last element and GetMessage adds a newline after every
                // line, so the stored message always ends with a line break when it is not empty.
                doc.message = GetMessage(lines, M_CONTENT_STARTING_LINE, lines.Length - 1);

                // This runs before validation, so an unclosed '[' makes this call throw, and the
                // catch below reports the error in place of ValidateBrackets.
                doc.cleanedMessage = GetCleanedMessage(doc.message);

                doc.options = ReadOptions(doc.message);

                // ValidateDocument gives null or an empty string for an acceptable document, hence
                // the IsNullOrEmpty test.
                string errorMessage = ValidateDocument(doc, filePath);

                if (string.IsNullOrEmpty(errorMessage))
                {
                    return doc;
                }
                else
                {
                    Debug.LogError(errorMessage);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(ConstructErrorMessage(e.ToString(), filePath));
            }

            return null;
        }
        public static CGDocument ReadConsequentialDocument(string source, string filePath)
        {
            try
            {
                CGDocument doc = new CGDocument();

                List<string> lines = new List<string>(source.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));

                int contentStartingIndex = 9;
                int contentEndIndex = lines.FindIndex((x) => x == M_PASSED_TAG) - 1;

                int passedConsequenceStartIndex = lines.FindIndex((x) => x == M_PASSED_TAG) + 1;
                int passedConsequenceEndIndex = lines.FindIndex((x) => x == M_FAILED_TAG) - 1;

                int failedConsequenceStartIndex = lines.FindIndex((x) => x == M_FAILED_TAG) + 1;
                int faildConsequenceEndIndex = lines.Count - 1;

                doc.documentType = GetDocumentType(lines[(int)LineContent.DOC_TYPE]);

                doc.documentID = GetDocumentID(filePath);

                doc.briefingID = GetBriefingID(lines[(int)LineContent.BRIEFING_ID]);
                doc.briefingIntID = StageInfo.Instance.GetIntID(doc.briefingID);

                doc.to = GetTo(lines[(int)LineContent.TO]);

                doc.from = GetFrom(lines[(int)LineContent.FROM]);

                doc.gender = GetGender(lines[(int)LineContent.GENDER]);

                doc.subject = GetSubject(lines[(int)LineContent.SUBJECT]);

                doc.instruction = GetInstruction(lines[(int)LineContent.INSTRUCTION]);

                // A grade that cannot be parsed becomes 0 and does not fail the document.
                doc.passingGrade = GetPassingGrade(lines[(int)LineContent.PASSING_GRADE]);

                doc.message = GetMessage(lines.ToArray(), contentStartingIndex, contentEndIndex);

                doc.cleanedMessage = GetCleanedMessage(doc.message);

                doc.options = ReadOptions(doc.message);

                // An exception inside GetConsequence yields a default Consequence whose fields are
                // null, so ValidateConsequentialDocument reports it and the outer catch does not.
                doc.passedConsequence = GetConsequence(lines.ToArray(), passedConsequenceStartIndex, passedConsequenceEndIndex);
                doc.failedConsequence = GetConsequence(lines.ToArray(), failedConsequenceStartIndex, faildConsequenceEndIndex);

                string errorMessage = ValidateDocument(doc, filePath);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Debug.LogError(errorMessage);
                    return null;
                }

                // Consequence checks run only after the message has passed, so a document with
                // both kinds of fault logs only the message error.
                errorMessage = ValidateConsequentialDocument(doc, filePath);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Debug.LogError(errorMessage);
                    return null;
                }

                return doc;
            }
            catch (Exception e)
            {
                Debug.LogError(ConstructErrorMessage(e.ToString(), filePath));
            }

            return null;
        }
        /// <summary>
        /// "CT" anywhere in the first line selects CT; every other line, including an empty one,
        /// gives FTW.
        /// </summary>
        private static DocumentType GetDocumentType(string line)
        {
            if (line.Contains("CT"))
            {
                return DocumentType.CT;
            }

            return DocumentType.FTW;
        }
        private static string GetDocumentID(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }
        /// <summary>
        /// The header getters strip their prefix by length only. They never compare the prefix text
        /// and trim nothing, so "Subject: Hi" gives " Hi" with its leading space. A line shorter
        /// than its prefix makes Substring throw.
        /// </summary>
        private static string GetBriefingID(string line)
        {
            return line.Substring(M_BRIEFING_LENGTH, line.Length - M_BRIEFING_LENGTH);
        }
        private static string GetTo(string line)
        {
            return line.Substring(M_TO_LENGTH, line.Length - M_TO_LENGTH);
        }
        private static string GetFrom(string line)
        {
            return line.Substring(M_FROM_LENGTH, line.Length - M_FROM_LENGTH);
        }
        /// <summary>
        /// Unlike the other header getters, a short gender line does not fail the document; the
        /// exception is swallowed and Gender.None returned.
        /// </summary>
        private static Gender GetGender(string line)
        {
            try
            {
                return GenderFromString(line.Substring(M_GENDER_LENGTH, line.Length - M_GENDER_LENGTH));
            }
            catch
            {
                return Gender.None;
            }
        }
        private static string GetSubject(string line)
        {
            return line.Substring(M_SUBJECT_LENGTH, line.Length - M_SUBJECT_LENGTH);
        }
        private static string GetInstruction(string line)
        {
            return line.Substring(M_INSTRUCTION_LENGTH, line.Length - M_INSTRUCTION_LENGTH);
        }
        /// <summary>
        /// Joins allLines[startingLineIndex..endLineIndex] inclusive and appends
        /// Environment.NewLine after each line, the last one included. When the end comes before
        /// the start, the result is an empty string.
        /// </summary>
        private static string GetMessage(string[] allLines, int startingLineIndex, int endLineIndex)
        {
            StringBuilder messageBuilder = new StringBuilder();
            for (int i = startingLineIndex; i <= endLineIndex; i++)
            {
                messageBuilder.AppendLine(allLines[i]);
            }

            return messageBuilder.ToString();
        }
        /// <summary>
        /// Replaces the text inside each bracket pair with its zero-based position, so "I
        /// [has|have] a [cat]" becomes "I [0] a [1]". These numbers match the indexes of the list
        /// ReadOptions builds from the same message. An empty slot "[]" still gets its number.
        /// </summary>
        private static string GetCleanedMessage(string rawMessage)
        {
            string returnedMessage = rawMessage;
            int optionStart = returnedMessage.IndexOf("[", 0) + 1;
            int id = 0;
            while (optionStart > 0)
            {
                int optionEnd = returnedMessage.IndexOf("]", optionStart);
                returnedMessage = returnedMessage.Remove(optionStart, optionEnd - optionStart);
                returnedMessage = returnedMessage.Insert(optionStart, id.ToString());
                // The text has changed length, so the search resumes just past the slot's own
                // start rather than at the old ']' index. A result of -1 from IndexOf makes
                // optionStart 0, which ends the loop.
                optionStart = returnedMessage.IndexOf("[", optionStart + 1) + 1;
                id++;
            }

            return returnedMessage;
        }
        /// <summary>
        /// Creates one GOption per bracket pair, in order of appearance, from the text between a
        /// '[' and the next ']'. An empty slot gives an option with one empty text.
        /// </summary>
        private static List<GOption> ReadOptions(string source)
        {
            List<GOption> options = new List<GOption>();

            int optionStart = source.IndexOf("[", 0) + 1;

            while (optionStart > 0)
            {
                int optionEnd = source.IndexOf("]", optionStart);

                string choices = source.Substring(optionStart, optionEnd - optionStart);

                options.Add(ReadOption(choices));

                // The search starts at the current ']', so the next slot is the first '[' after
                // it.
                optionStart = source.IndexOf("[", optionEnd) + 1;
            }

            return options;
        }
        /// <summary>
        /// Splits a slot on M_SPLITTER and keeps empty pieces: "has|have" gives two texts, "has"
        /// gives one, and "a||b" gives three with an empty one in the middle.
        /// </summary>
        private static GOption ReadOption(string source)
        {
            GOption option = new GOption();

            try
            {
                string[] texts = source.Split(M_SPLITTER, StringSplitOptions.None);
                option.texts = new List<string>();
                for (int i = 0; i < texts.Length; i++)
                {
                    option.texts.Add(texts[i]);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return option;
        }
        /// <summary>
        /// Stops at the first problem, checking bracket pairing first and then the option count
        /// rule for the document type. Each error is wrapped with the given path or ID by
        /// ConstructErrorMessage, and null means the document passed.
        /// </summary>
        private static string ValidateDocument(GDocument doc, string filePath)
        {
            string rs = ValidateBrackets(doc.message);
            if (!string.IsNullOrEmpty(rs))
            {
                return ConstructErrorMessage(rs, filePath);
            }

            if (doc.documentType == DocumentType.CT)
            {
                rs = ValidateCT(doc);
                if (!string.IsNullOrEmpty(rs))
                {
                    return ConstructErrorMessage(rs, filePath);
                }
            }
            else if (doc.documentType == DocumentType.FTW)
            {
                rs = ValidateFTW(doc);
                if (!string.IsNullOrEmpty(rs))
                {
                    return ConstructErrorMessage(rs, filePath);
                }
            }

            return null;
        }
        private static string ConstructErrorMessage(string message, string filePath)
        {
            return $"Error reading document: {filePath}\ndetails:\n{message}";
        }
        /// <summary>
        /// Walks the brackets the same way ReadOptions does, but discards the extracted text. An
        /// unmatched '[' makes the Substring length negative, and the text of the resulting
        /// exception becomes the error.
        /// </summary>
        private static string ValidateBrackets(string message)
        {
            try
            {
                int optionStart = message.IndexOf("[", 0) + 1;
                while (optionStart > 0)
                {
                    int optionEnd = message.IndexOf("]", optionStart);
                    string choices = message.Substring(optionStart, optionEnd - optionStart);
                    optionStart = message.IndexOf("[", optionEnd) + 1;
                }
            }
            catch (Exception e)
            {
                return $"!Brackets Error!\n{e.ToString()}";
            }

            return "";
        }
        /// <summary>
        /// Every FTW slot must hold exactly one text, that is, no '|'. A message with no slots
        /// passes.
        /// </summary>
        private static string ValidateFTW(GDocument doc)
        {
            foreach (GOption option in doc.options)
            {
                if (option.texts.Count != 1)
                {
                    return "!Format Error!\nAn FTW document should has only 1 option.";
                }
            }

            return "";
        }
        /// <summary>
        /// Every CT slot needs at least two '|'-separated texts. A message with no slots passes.
        /// </summary>
        private static string ValidateCT(GDocument doc)
        {
            foreach (GOption option in doc.options)
            {
                if (option.texts.Count <= 1)
                {
                    return "!Format Error!\nA CT document should has multiple options";
                }
            }

            return "";
        }
        /// <summary>
        /// Parses the value after the prefix with the invariant culture, so "Passing_Grade:0.75"
        /// gives 0.75 whatever the device locale. A short line or an unparsable value gives 0.
        /// </summary>
        private static float GetPassingGrade(string line)
        {
            try
            {
                return (float)Convert.ToDouble(line.Substring(M_PASSING_GRADE_LENGTH, line.Length - M_PASSING_GRADE_LENGTH), CultureInfo.InvariantCulture);
            }
            catch
            {

            }

            return 0f;
        }
        /// <summary>
        /// Reads one consequence block: the title comes from startingIndex, the image ID from the
        /// next line, and the content from the lines after that up to endIndex. Any exception, such
        /// as an index out of range, returns default, a struct whose fields are all null.
        /// </summary>
        private static CGDocument.Consequence GetConsequence(string[] lines, int startingIndex, int endIndex)
        {
            try
            {
                CGDocument.Consequence result = new CGDocument.Consequence();
                result.title = lines[startingIndex].Substring(M_TITLE_LENGTH, lines[startingIndex].Length - M_TITLE_LENGTH);
                result.imageID = lines[startingIndex + 1].Substring(M_IMAGE_LENGTH, lines[startingIndex + 1].Length - M_IMAGE_LENGTH);
                result.content = GetMessage(lines, startingIndex + 2, endIndex);
                return result;
            }
            catch
            {

            }

            return default;
        }
        /// <summary>
        /// Each consequence needs a non-empty title, image ID and content. The passed consequence
        /// is checked first and only the first failure is reported; an empty string means both are
        /// complete.
        /// </summary>
        private static string ValidateConsequentialDocument(CGDocument document, string filePath)
        {
            if (string.IsNullOrEmpty(document.passedConsequence.content) ||
                string.IsNullOrEmpty(document.passedConsequence.imageID) ||
                string.IsNullOrEmpty(document.passedConsequence.title))
            {
                return ConstructErrorMessage("error on passed consequence", filePath);
            }

            if (string.IsNullOrEmpty(document.failedConsequence.content) ||
                string.IsNullOrEmpty(document.failedConsequence.imageID) ||
                string.IsNullOrEmpty(document.failedConsequence.title))
            {
                return ConstructErrorMessage("error on failed consequence", filePath);
            }

            return "";
        }

        /// <summary>
        /// Matches "male" and "female" ignoring case. Any other text, an empty string or null gives
        /// Gender.None.
        /// </summary>
        public static Gender GenderFromString(string genderString)
        {
            try
            {
                if (string.Equals(genderString, "male", StringComparison.OrdinalIgnoreCase))
                {
                    return Gender.Male;
                }
                else if (string.Equals(genderString, "female", StringComparison.OrdinalIgnoreCase))
                {
                    return Gender.Female;
                }
                return Gender.None;
            }
            catch
            {
                return Gender.None;
            }
        }

        /// <summary>
        /// Builds a container from exported record arrays. Plain FTW and CT documents go into
        /// separate lists, while chain records fill storyDocuments and consequential records fill
        /// consequentialDocuments, with the FTW ones ahead of the CT ones in both. The document
        /// type comes from the container a record sits in, not from its content, and records that
        /// fail conversion are left out.
        /// </summary>
        public static GDocumentContainer ConvertContainer(
            Brirelin.FTWContainer ftwContainer,
            Brirelin.CTContainer ctContainer,
            Brirelin.FTWChainContainer ftwChainContainer,
            Brirelin.CTChainContainer ctChainContainer,
            Brirelin.FTWConsequentialContainer ftwConsequentialContainer,
            Brirelin.CTConsequentialContainer ctConsequentialContainer,
            float version)
        {
            GDocumentContainer documentContainer = new GDocumentContainer
            {
                version = version,
                ftwDocuments = GetDocuments(ftwContainer.ftw_export, DocumentType.FTW),
                ctDocuments = GetDocuments(ctContainer.cloze_export, DocumentType.CT),
                storyDocuments = new List<GDocument>()
            };

            documentContainer.storyDocuments.AddRange(GetDocuments(ftwChainContainer.ftw_chain_export, DocumentType.FTW));
            documentContainer.storyDocuments.AddRange(GetDocuments(ctChainContainer.cloze_chain_export, DocumentType.CT));
            documentContainer.consequentialDocuments = new List<CGDocument>();
            documentContainer.consequentialDocuments.AddRange(GetDocuments(ftwConsequentialContainer.ftw_consequential_export, DocumentType.FTW));
            documentContainer.consequentialDocuments.AddRange(GetDocuments(ctConsequentialContainer.cloze_consequential_export, DocumentType.CT));

            return documentContainer;
        }
        /// <summary>
        /// Converts each record and keeps only those that pass; ConvertDocument has already logged
        /// the failures.
        /// </summary>
        private static List<GDocument> GetDocuments(Brirelin.ADocument[] aDocuments, DocumentType documentType)
        {
            List<GDocument> documents = new List<GDocument>();
            foreach (Brirelin.ADocument aDocument in aDocuments)
            {
                GDocument document = ConvertDocument(aDocument, documentType);
                if (document != null)
                {
                    documents.Add(document);
                }
            }
            return documents;
        }
        private static List<CGDocument> GetDocuments(Brirelin.ACDocument[] acDocuments, DocumentType documentType)
        {
            List<CGDocument> documents = new List<CGDocument>();
            foreach (Brirelin.ACDocument acDocument in acDocuments)
            {
                CGDocument document = ConvertDocument(acDocument, documentType);
                if (document != null)
                {
                    documents.Add(document);
                }
            }
            return documents;
        }
        /// <summary>
        /// Maps an exported record field by field in place of parsing header lines, then runs the
        /// same slot processing and validation as ReadDocument. The record ID takes the place of
        /// the file path in error messages. Any exception, including one from a null text, yields
        /// null.
        /// </summary>
        public static GDocument ConvertDocument(Brirelin.ADocument aDocument, DocumentType documentType)
        {
            try
            {
                GDocument document = new GDocument();

                document.documentType = documentType;

                document.documentID = aDocument.id.ToString();

                document.briefingID = aDocument.chapter;
                document.briefingIntID = StageInfo.Instance.GetIntID(aDocument.chapter);

                document.to = aDocument.to;

                document.from = aDocument.from;

                document.gender = GenderFromString(aDocument.gender);

                document.subject = aDocument.subject;

                document.instruction = aDocument.instruction;

                document.message = aDocument.text;

                document.cleanedMessage = GetCleanedMessage(aDocument.text);

                document.options = ReadOptions(aDocument.text);

                string errorMessage = ValidateDocument(document, document.documentID);

                if (string.IsNullOrEmpty(errorMessage))
                {
                    return document;
                }
                else
                {
                    Debug.LogError(errorMessage);
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(ConstructErrorMessage(e.ToString(), aDocument.id.ToString()));
                return null;
            }
        }
        /// <summary>
        /// The consequential counterpart also copies the passing grade and the six consequence
        /// fields. It requires both validations to pass, and the consequence check runs only after
        /// the message check has succeeded.
        /// </summary>
        public static CGDocument ConvertDocument(Brirelin.ACDocument acDocument, DocumentType documentType)
        {
            try
            {
                CGDocument document = new CGDocument();

                document.documentType = documentType;

                document.documentID = acDocument.id.ToString();

                document.briefingID = acDocument.chapter;
                document.briefingIntID = StageInfo.Instance.GetIntID(acDocument.chapter);

                document.to = acDocument.to;

                document.from = acDocument.from;

                document.gender = GenderFromString(acDocument.gender);

                document.subject = acDocument.subject;

                document.instruction = acDocument.instruction;

                document.message = acDocument.text;

                document.cleanedMessage = GetCleanedMessage(acDocument.text);

                document.options = ReadOptions(acDocument.text);

                document.passingGrade = acDocument.passing_grade;

                document.passedConsequence = new CGDocument.Consequence()
                {
                    title = acDocument.passed_consequence_title,
                    imageID = acDocument.passed_consequence_image,
                    content = acDocument.passed_consequence_content
                };

                document.failedConsequence = new CGDocument.Consequence()
                {
                    title = acDocument.failed_consequence_title,
                    imageID = acDocument.failed_consequence_image,
                    content = acDocument.failed_consequence_content
                };

                string errorMessage = ValidateDocument(document, document.documentID);
                if (string.IsNullOrEmpty(errorMessage)) errorMessage = ValidateConsequentialDocument(document, document.documentID);

                if (string.IsNullOrEmpty(errorMessage))
                {
                    return document;
                }
                else
                {
                    Debug.LogError(errorMessage);
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(ConstructErrorMessage(e.ToString(), acDocument.id.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Separates the alternative texts inside one bracket slot.
        /// </summary>
        private const char M_SPLITTER = '|';
        /// <summary>
        /// The first message line of a plain document, right after the content tag at index 7.
        /// </summary>
        private const int M_CONTENT_STARTING_LINE = 8;

        private const string M_CONTENT_TAG = "---Content---";

        /// <summary>
        /// ReadConsequentialDocument finds these tags only on lines that equal them exactly.
        /// </summary>
        private const string M_PASSED_TAG = "---Passed---";
        private const string M_FAILED_TAG = "---Failed---";

        /// <summary>
        /// Prefix lengths used to cut header values; only the length of each prefix matters, since
        /// its letters are never compared.
        /// </summary>
        private static readonly int M_BRIEFING_LENGTH = "Briefing:".Length;
        private static readonly int M_TO_LENGTH = "To:".Length;
        private static readonly int M_FROM_LENGTH = "From:".Length;
        private static readonly int M_GENDER_LENGTH = "Gender:".Length;
        private static readonly int M_SUBJECT_LENGTH = "Subject:".Length;
        private static readonly int M_INSTRUCTION_LENGTH = "Instruction:".Length;

        private static readonly int M_PASSING_GRADE_LENGTH = "Passing_Grade:".Length;
        private static readonly int M_TITLE_LENGTH = "Title:".Length;
        private static readonly int M_IMAGE_LENGTH = "Image:".Length;
    }

    /// <summary>
    /// The result of ConvertContainer; version is copied through unchanged.
    /// </summary>
    [System.Serializable]
    public class GDocumentContainer
    {
        public float version;
        public List<GDocument> ftwDocuments;
        public List<GDocument> ctDocuments;
        public List<GDocument> storyDocuments;
        public List<CGDocument> consequentialDocuments;
    }

    /// <summary>
    /// The choices of one bracketed slot; texts[0] is the right text.
    /// </summary>
    [System.Serializable]
    public class GOption
    {
        public List<string> texts;
    }

    /// <summary>
    /// A document as produced by both readers: message keeps the raw bracketed text, cleanedMessage
    /// holds the same text with numbered slots, and options[i] holds the choices for slot "[i]".
    /// </summary>
    [System.Serializable]
    public class GDocument
    {
        public DocumentType documentType;
        public string documentID;

        public string briefingID;
        public int briefingIntID;

        public string to;
        public string from;

        public Gender gender;

        public string subject;

        public string instruction;
        public string message;
        public string cleanedMessage;

        public List<GOption> options;
    }
    [System.Serializable]
    public class CGDocument : GDocument
    {
        /// <summary>
        /// The content shown for one outcome, read from a Title line, an Image line and the lines
        /// after them, or copied from an exported record.
        /// </summary>
        [Serializable]
        public struct Consequence
        {
            public string imageID;
            public string title;
            public string content;
        }

        /// <summary>
        /// Read from the Passing_Grade line; it is 0 when that line cannot be parsed.
        /// </summary>
        public float passingGrade;

        public Consequence passedConsequence;
        public Consequence failedConsequence;
    }
}
