namespace Grammarian.Battle.UI
{
    /// <summary>
    /// Who answered or owns a question. None is 0, so a default answer or question belongs to
    /// nobody.
    /// </summary>
    public enum PlayerType
    {
        None,
        Player,
        Enemy
    }

    public interface IAnswerInfo
    {
        int WordIndex { get; set; }
        PlayerType PlayerType { get; set; }
    }

    public interface IQuestionInfo
    {
        int MinWordID { get; set; }
        int MaxWordID { get; set; }
        PlayerType PlayerType { get; set; }
    }
}
