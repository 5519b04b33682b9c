/*
 * Identifies an issue and the user who created it, both by typed ids, for dismissing a
 * notification.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

public class DismissIssueReceivedNotificationModel
{
    public Id<User> IssueCreatorId { get; set; }
    public Id<Issue> IssueId { get; set; }
}
