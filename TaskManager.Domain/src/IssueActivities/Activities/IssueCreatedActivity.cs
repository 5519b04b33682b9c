/*
 * Activity entry recording that a user created an issue, tagged IssueCreated. The public
 * constructor copies the activity, issue and editor ids without validation. Private setters keep
 * those ids fixed afterwards.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueCreatedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueCreated;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private IssueCreatedActivity()
    {
    }

    public IssueCreatedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
