/*
 * Activity entry for an issue moved to review, tagged IssueMovedToReview. It stores the issue id,
 * the editor who moved it and the requester. The constructor copies these without checks, and
 * private setters fix them afterwards.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueMovedToReviewActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueMovedToReview;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> RequesterUserId { get; private set; }

    private IssueMovedToReviewActivity()
    {
    }

    public IssueMovedToReviewActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> requesterUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        RequesterUserId = requesterUserId;
    }
}
