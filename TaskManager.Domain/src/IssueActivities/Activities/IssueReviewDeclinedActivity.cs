/*
 * Activity entry for a declined review, tagged IssueReviewDeclined. It records the issue, the
 * editor who declined and the assignee concerned. All four ids are set once by the constructor,
 * unchecked, through private setters.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueReviewDeclinedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueReviewDeclined;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }

    private IssueReviewDeclinedActivity()
    {
    }

    public IssueReviewDeclinedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> assigneeUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AssigneeUserId = assigneeUserId;
    }
}
