/*
 * Activity entry recording that a user withdrew an issue's review, tagged IssueReviewWithdrawn. It
 * stores only the activity, issue and editor ids. These are set unchecked by the constructor and
 * kept fixed.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueReviewWithdrawnActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueReviewWithdrawn;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private IssueReviewWithdrawnActivity()
    {
    }

    public IssueReviewWithdrawnActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
