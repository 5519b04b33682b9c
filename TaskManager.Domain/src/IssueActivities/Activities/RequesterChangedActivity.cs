/*
 * Activity entry for a change of requester, tagged RequesterChanged. It records the issue, the
 * editor making the change and the new requester's id. The previous requester is not stored.
 * Values are set unchecked by the constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class RequesterChangedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RequesterChanged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> NewRequesterUserId { get; private set; }

    private RequesterChangedActivity()
    {
    }

    public RequesterChangedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> newRequesterUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        NewRequesterUserId = newRequesterUserId;
    }
}
