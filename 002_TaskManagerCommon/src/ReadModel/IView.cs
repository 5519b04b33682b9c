namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A read model view row, identified by its ViewId.
    /// </summary>
    public interface IView
    {
        string ViewId { get; }
    }
}
