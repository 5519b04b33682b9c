/*
 * Activity entry for a reverted delegation, tagged IssueDelegationReverted. Alongside the issue
 * and editor ids, it records the pending assignee, not a confirmed one. All values come from the
 * constructor unchecked and cannot be changed afterwards.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueDelegationRevertedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueDelegationReverted;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> PendingAssigneeUserId { get; private set; }

    private IssueDelegationRevertedActivity()
    {
    }

    public IssueDelegationRevertedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> pendingAssigneeUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        PendingAssigneeUserId = pendingAssigneeUserId;
    }
}
