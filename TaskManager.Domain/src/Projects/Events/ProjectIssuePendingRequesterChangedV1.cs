/*
 * Records a pending requester change for an issue in a project. It has a bare Obsolete attribute
 * and only a protected constructor, and PendingRequesterId may be null.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

[Obsolete]
public class ProjectIssuePendingRequesterChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User>? PendingRequesterId { get; protected set; }

    protected ProjectIssuePendingRequesterChangedV1()
    {
    }
}
