/*
 * Event recording one user pinging another on an issue, together with the issue creator, but with
 * no IssuePings id. Its public constructor is marked obsolete and points to IssueUserPingedV2,
 * which is the event that IssuePings.Ping applies.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

public class IssueUserPingedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueCreatorUserId { get; protected set; }
    public Id<User> PingingUserId { get; protected set; }
    public Id<User> PingedUserId { get; protected set; }

    protected IssueUserPingedV1()
    {
    }

    [Obsolete("Use IssueUserPingedV2 instead")]
    public IssueUserPingedV1(Id<Issue> issueId,
        Id<User> issueCreatorUserId,
        Id<User> pingingUserId,
        Id<User> pingedUserId)
    {
        IssueId = issueId;
        IssueCreatorUserId = issueCreatorUserId;
        PingingUserId = pingingUserId;
        PingedUserId = pingedUserId;
    }
}
