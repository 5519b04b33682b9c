/*
 * Activity entry tagged RequesterRejected, holding only the activity, issue and editor ids. The
 * type is marked with the Obsolete attribute, so any reference is flagged at build time. Values
 * are set once through private setters.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

[Obsolete]
public sealed class RequesterRejectedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RequesterRejected;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private RequesterRejectedActivity()
    {
    }

    public RequesterRejectedActivity(
        Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
