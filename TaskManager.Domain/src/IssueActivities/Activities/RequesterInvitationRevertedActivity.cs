/*
 * Activity entry tagged RequesterInvitationReverted, recording the issue, the editor and the
 * pending requester whose invitation was undone. The type carries the Obsolete attribute, so
 * references are flagged at build time. Its fields are fixed once constructed.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

[Obsolete]
public sealed class RequesterInvitationRevertedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RequesterInvitationReverted;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> PendingRequesterUserId { get; private set; }

    private RequesterInvitationRevertedActivity()
    {
    }

    public RequesterInvitationRevertedActivity(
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
