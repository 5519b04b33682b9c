namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// A read model view row, identified by its ViewId. Version grows with every projected change;
    /// the Related ids tell the state sync which entities a change of the view touches.
    /// </summary>
    public interface IView
    {
        string ViewId { get; }
        long Version { get; set; }
        string RelatedIssueId { get; }
        string RelatedUserId { get; }
        string RelatedProjectId { get; }
        string RelatedWorkgroupId { get; }
        string RelatedListName { get; }
        string RelatedInboxItemId { get; }
    }
}
