namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A view row owned by one user; the view repository stamps the owner on every write.
    /// </summary>
    public interface IUserScopedView : IView
    {
        string OwnerUserId { get; set; }
    }
}
