namespace Grammarian
{
    /// <summary>
    /// Find-the-wrong-word or cloze document. The names are written into leaderboard ids and parsed
    /// back from them.
    /// </summary>
    public enum DocumentType
    {
        FTW,
        CT
    }
}
