/*
 * A per-user view row recording that a user is a member of a workgroup. RelatedUserId is the
 * member's id, not the owner's.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Workgroups.Views;

public class WorkgroupMemberView : IUserScopedView, IEventsBasedView
{
    public string? WorkgroupId { get; set; }

    public string? MemberUserId { get; set; }

    /// <summary>
    /// Built from both ids joined by a semicolon, for example workgroup "w1" and member "u7" give
    /// "w1;u7". A null part becomes empty, so a row with no member id gives "w1;".
    /// </summary>
    public string? ViewId => string.Join(";", WorkgroupId, MemberUserId);

    public long Version { get; set; }

    public string? OwnerUserId { get; set; }

    public string? RelatedIssueId { get; }

    public string? RelatedUserId => MemberUserId;

    public string? RelatedProjectId { get; }

    public string? RelatedWorkgroupId => WorkgroupId;

    public string? RelatedListName { get; }

    public string? RelatedInboxItemId { get; }
}
