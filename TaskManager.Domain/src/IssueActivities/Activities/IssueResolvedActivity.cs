/*
 * Activity entry recording that a user resolved an issue, tagged IssueResolved. The constructor
 * copies the activity, issue and editor ids without validation. Private setters keep them fixed
 * afterwards.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueResolvedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueResolved;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private IssueResolvedActivity()
    {
    }

    public IssueResolvedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
