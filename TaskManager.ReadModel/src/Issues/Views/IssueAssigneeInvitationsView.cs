namespace TaskManager.ReadModel.Issues.Views;

using TaskManager.Common.ReadModel;

/// <summary>
/// Stores an assignee invitation with its requester, designated acceptor and outcome flags, scoped
/// to an owning user.
/// </summary>
public class IssueAssigneeInvitationsView : IUserScopedView, IEventsBasedView
{
    public string ViewId => Id;
    public string Id { get; set; }
    public string RequesterId { get; set; }
    public string DesignatedAcceptorId { get; set; }
    /// <summary>
    /// IsRejectable, IsAccepted and IsRejected are independent booleans; nothing in this class ties
    /// them together.
    /// </summary>
    public bool IsRejectable { get; set; }
    public bool IsAccepted { get; set; }
    public bool IsRejected { get; set; }
    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    /// <summary>
    /// All six related ids are getter-only and never assigned, so they are null, including
    /// RelatedIssueId.
    /// </summary>
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
