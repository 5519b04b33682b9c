namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A view row owned by one user, with the ids of the entities it relates to (null where none),
    /// so changes to it can be routed to what it describes.
    /// </summary>
    public interface IUserScopedView : IView
    {
        long Version { get; set; }
        string OwnerUserId { get; set; }
        string RelatedIssueId { get; }
        string RelatedUserId { get; }
        string RelatedProjectId { get; }
        string RelatedWorkgroupId { get; }
        string RelatedListName { get; }
        string RelatedInboxItemId { get; }
    }
}
