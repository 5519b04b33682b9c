/*
 * Records the watcher list of an issue in a project. A null list passed to the constructor is
 * stored as an empty array, and the property initializer gives the same empty default when the
 * protected constructor is used.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class IssueWatchersChangedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public IReadOnlyCollection<Id<User>> Watchers { get; protected set; } = Array.Empty<Id<User>>();

    protected IssueWatchersChangedV1() { }

    public IssueWatchersChangedV1(Id<Project> projectId, Id<Issue> issueId, IReadOnlyCollection<Id<User>> watchers)
    {
        ProjectId = projectId;
        IssueId = issueId;
        Watchers = watchers ?? Array.Empty<Id<User>>();
    }
}
