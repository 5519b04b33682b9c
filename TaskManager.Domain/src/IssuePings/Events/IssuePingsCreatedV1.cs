/*
 * Creation event keyed only by issue and creator user, with no IssuePings id; its public
 * constructor is marked obsolete, pointing to IssuePingsCreatedV2, which carries the stream id
 * instead.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

public class IssuePingsCreatedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueCreatorUserId { get; protected set; }

    protected IssuePingsCreatedV1()
    {
    }

    [Obsolete("Use IssuePingsCreatedV2 instead")]
    public IssuePingsCreatedV1(Id<Issue> issueId,
        Id<User> issueCreatorUserId)
    {
        IssueId = issueId;
        IssueCreatorUserId = issueCreatorUserId;
    }
}
