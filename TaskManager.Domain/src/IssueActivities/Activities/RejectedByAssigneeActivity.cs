/*
 * Activity entry recording a rejection by the assignee, tagged RejectedByAssignee. It holds the
 * activity, issue and editor ids. The constructor copies these without validation, and private
 * setters keep them fixed.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class RejectedByAssigneeActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RejectedByAssignee;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private RejectedByAssigneeActivity()
    {
    }

    public RejectedByAssigneeActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
