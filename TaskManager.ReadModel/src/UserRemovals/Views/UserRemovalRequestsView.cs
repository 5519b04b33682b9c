/*
 * Tracks one user removal request from the request through acknowledgement to acceptance. The
 * later timestamps stay null until those steps happen.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.UserRemovals.Views;

public class UserRemovalRequestsView : IUserScopedView
{
    public string UserId { get; set; }
    public string RequestId { get; set; }
    public DateTime RequestedAt { get; set; }
    public DateTime? AcknowledgedAt { get; set; }
    public DateTime? AcceptedAt { get; set; }

    /// <summary>
    /// Keyed by request id, so one user may have several requests.
    /// </summary>
    public string ViewId => RequestId;
    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
