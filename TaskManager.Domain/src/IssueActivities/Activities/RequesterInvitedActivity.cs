/*
 * Activity entry tagged RequesterInvited, holding the issue, the inviting editor and the pending
 * requester's id. The type carries the Obsolete attribute, so references are flagged at build
 * time. All values are copied unchecked by the constructor.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

[Obsolete]
public sealed class RequesterInvitedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RequesterInvited;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> PendingRequesterUserId { get; private set; }

    private RequesterInvitedActivity()
    {
    }

    public RequesterInvitedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> pendingRequesterUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        PendingRequesterUserId = pendingRequesterUserId;
    }
}
