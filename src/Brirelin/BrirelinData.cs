using System;

namespace Grammarian.Brirelin
{
    /// <summary>
    /// One exported document record as the server sends it. The text holds the bracketed slots
    /// that DocumentReader turns into options.
    /// </summary>
    [Serializable]
    public class ADocument
    {
        public int id;
        public string chapter;
        public string to;
        public string from;
        public string gender;
        public string subject;
        public string instruction;
        public string text;
    }

    /// <summary>
    /// A consequential document record: a document plus its passing grade and the news shown when
    /// it is passed or failed.
    /// </summary>
    [Serializable]
    public class ACDocument : ADocument
    {
        public float passing_grade;
        public string passed_consequence_title;
        public string passed_consequence_image;
        public string passed_consequence_content;
        public string failed_consequence_title;
        public string failed_consequence_image;
        public string failed_consequence_content;
    }

    [Serializable]
    public class FTWContainer
    {
        public ADocument[] ftw_export;
    }

    [Serializable]
    public class CTContainer
    {
        public ADocument[] cloze_export;
    }

    [Serializable]
    public class FTWChainContainer
    {
        public ADocument[] ftw_chain_export;
    }

    [Serializable]
    public class CTChainContainer
    {
        public ADocument[] cloze_chain_export;
    }

    [Serializable]
    public class FTWConsequentialContainer
    {
        public ACDocument[] ftw_consequential_export;
    }

    [Serializable]
    public class CTConsequentialContainer
    {
        public ACDocument[] cloze_consequential_export;
    }

    public interface ILoginHandler
    {
        string XAuthToken { get; }
        long ResponseCode { get; }
    }

    public interface IVersionHandler
    {
        long ResponseCode { get; }
        float LocalVersion { get; }
        float CloudVersion { get; }
        bool ReadLocalVersion(string path);
    }

    public interface IDownloadHandler
    {
        long ResponseCode { get; }
        string DownloadedText { get; }
    }
}
