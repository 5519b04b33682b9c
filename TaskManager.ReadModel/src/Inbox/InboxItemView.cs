/*
 * Holds one user-owned inbox item linking an issue, its assignee and requester, an invitation and
 * a cycle. CreatedAt and DeletedAt change only through update methods that move them forward, so
 * older timestamps arriving late never roll them back.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Inbox;

public class InboxItemView : IUserScopedView
{
    public InboxItemView()
    {
    }

    public InboxItemView(DateTime createdAt) => CreatedAt = createdAt;

    public string ViewId { get; set; }
    public string Category { get; set; }
    public string Subcategory { get; set; }
    public string IssueId { get; set; }
    public string AssigneeId { get; set; }
    public string RequesterId { get; set; }
    public bool? IsInitialized { get; set; }
    public string OwnerUserId { get; set; }
    public string InvitationId { get; set; }
    public bool? IsInvitationAttachedToIssue { get; set; }
    public string CycleId { get; set; }
    public DateTime? CreatedAt { get; private set; }
    public DateTime? DeletedAt { get; private set; }

    /// <summary>
    /// The first call always sets the value; later calls apply only a strictly later time, so with
    /// CreatedAt at 10:00 a call with 10:00 is ignored and 11:00 is kept.
    /// </summary>
    public void UpdateCreatedAt(DateTime dateTime)
    {
        if (CreatedAt.HasValue && dateTime <= CreatedAt) return;

        CreatedAt = dateTime;
    }

    /// <summary>
    /// Same forward-only rule as UpdateCreatedAt, applied to DeletedAt.
    /// </summary>
    public void UpdateDeletedAt(DateTime dateTime)
    {
        if (DeletedAt.HasValue && dateTime <= DeletedAt) return;

        DeletedAt = dateTime;
    }

    public long Version { get; set; }
    public string RelatedIssueId => IssueId;
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }

    public override string ToString() => $"{ViewId}|{Category}|{Subcategory}";
}
