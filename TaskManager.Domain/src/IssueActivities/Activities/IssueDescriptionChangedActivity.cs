/*
 * Activity entry noting that a user changed an issue's description, tagged
 * IssueDescriptionChanged. It stores only the issue and editor ids, not the old or new text. The
 * values are set once by the constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueDescriptionChangedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueDescriptionChanged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private IssueDescriptionChangedActivity()
    {
    }

    public IssueDescriptionChangedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
