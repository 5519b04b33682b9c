/*
 * Older stream-initializing event for a help-request aggregate, carrying the aggregate id, owner
 * id and issue id, and marked obsolete.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated;

[Obsolete("Use IssueHelpRequestsCreatedV1 instead")]
public class IssueHelpRequestsCreatedV1: DomainEvent, IInitializeStream
{
    public Id<IssueHelpRequests> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; } = default!;

    /// <summary>
    /// The protected parameterless constructor is the only one, so the event has no public way to
    /// be created.
    /// </summary>
    protected IssueHelpRequestsCreatedV1() { }
}
