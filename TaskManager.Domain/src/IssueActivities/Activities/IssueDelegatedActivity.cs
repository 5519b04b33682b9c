/*
 * Activity entry for an issue being delegated, tagged IssueDelegated. It stores the editor,
 * requester and assignee ids together with the issue id. Everything is set once by the constructor
 * and read through private-set properties.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueDelegatedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueDelegated;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }
    public Id<User> RequesterUserId { get; private set; }

    private IssueDelegatedActivity()
    {
    }

    /// <summary>
    /// The requester comes before the assignee here, while the properties list the assignee first.
    /// Both are Id&lt;User&gt;, so swapped arguments would still compile.
    /// </summary>
    public IssueDelegatedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> requesterUserId,
        Id<User> assigneeUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        RequesterUserId = requesterUserId;
        AssigneeUserId = assigneeUserId;
    }
}
