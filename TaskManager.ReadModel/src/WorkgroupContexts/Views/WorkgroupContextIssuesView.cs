/*
 * Materialized view row linking one workgroup context to one issue, with one row per pair.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.WorkgroupContexts.Views;

public class WorkgroupContextIssuesView : IUserScopedView
{
    public string WorkgroupContextId { get; set; }

    public string IssueId { get; set; }

    /// <summary>
    /// The two ids are joined with a semicolon, so context "c1" and issue "i9" give "c1;i9".
    /// </summary>
    public string ViewId => $"{string.Join<string>(';', 
        [ WorkgroupContextId, IssueId ])}";

    public long Version { get; set; }

    public string? OwnerUserId { get; set; }

    /// <summary>
    /// The issue is the only relation this row carries.
    /// </summary>
    public string RelatedIssueId => IssueId;
    public string? RelatedUserId => null;

    public string? RelatedProjectId => null;

    public string? RelatedWorkgroupId => null;

    public string? RelatedListName => null;

    public string? RelatedInboxItemId => null;
}
