/*
 * Activity entry recording that a user reopened an issue, tagged IssueReopened. The constructor
 * stores the activity, issue and editor ids unchecked. Private setters keep them fixed after
 * creation.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueReopenedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueReopened;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private IssueReopenedActivity()
    {
    }

    public IssueReopenedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
