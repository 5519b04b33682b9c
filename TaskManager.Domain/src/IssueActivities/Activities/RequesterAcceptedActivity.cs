/*
 * Activity entry tagged RequesterAccepted, holding the activity, issue and editor ids. The type is
 * marked with the Obsolete attribute, so new references are flagged at build time. Its values are
 * set once by the constructor.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

[Obsolete]
public sealed class RequesterAcceptedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.RequesterAccepted;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    private RequesterAcceptedActivity()
    {
    }

    public RequesterAcceptedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}
