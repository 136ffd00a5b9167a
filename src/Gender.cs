namespace Grammarian
{
    /// <summary>
    /// The player's and a document's gender. None is what an unreadable gender line gives.
    /// </summary>
    public enum Gender
    {
        None,
        Male,
        Female
    }
}
