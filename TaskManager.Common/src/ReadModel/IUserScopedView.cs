namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A view row owned by one user; the repository stamps OwnerUserId on every write.
    /// </summary>
    public interface IUserScopedView : IView
    {
        string OwnerUserId { get; set; }
    }
}
