/*
 * Models a named, optionally colored context within a workgroup as an event-sourced aggregate that
 * issues can be attached to. Public methods check their arguments with Assert.NotEmpty and then
 * Apply an event; the private When overloads update the properties and the set of attached issue
 * ids. Delete first records a detach for each attached issue, then the deletion, which sets
 * IsDeleted and DeletedAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.WorkgroupContexts;

public class WorkgroupContext : EventSourcedEntity<WorkgroupContext>, IAggregateRoot
{
    public override Id<WorkgroupContext> Id { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }

    public bool IsDeleted { get; protected set; }
    public DateTime? DeletedAt { get; protected set; }

    /// <summary>
    /// Ids of the issues attached now. The set changes only through attach and detach events, and
    /// it is used to reject duplicate attaches and to drive Delete.
    /// </summary>
    private readonly HashSet<Id<Issue>> _attachedIssuesIds = [];

    public WorkgroupContext(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }
    
    /// <summary>
    /// A label created with no color.
    /// </summary>
    public WorkgroupContext(Id<WorkgroupContext> id, Id<Workgroup> workgroupId, Id<User> creatorId, string name)
        : this(id, workgroupId, creatorId, name, null!)
    {
    }

    /// <summary>
    /// Id, workgroup, creator and name are required; color is not, and null is allowed.
    /// </summary>
    public WorkgroupContext(Id<WorkgroupContext> id, Id<Workgroup> workgroupId, Id<User> creatorId, string name, string color)
    {
        Assert.NotEmpty<ArgumentRequired>(id.Value, nameof(id));
        Assert.NotEmpty<ArgumentRequired>(workgroupId.Value, nameof(workgroupId));
        Assert.NotEmpty<ArgumentRequired>(creatorId.Value, nameof(creatorId));
        Assert.NotEmpty<ArgumentRequired>(name, nameof(name));

        Apply(new WorkgroupContextCreatedV1(id, workgroupId, creatorId, name, color));
    }

    private void When(WorkgroupContextCreatedV1 contextCreated)
    {
        Id = contextCreated.Id;
        WorkgroupId = contextCreated.WorkgroupId;
        Name = contextCreated.Name;
        Color = contextCreated.Color;
    }

    public void SetName(Id<User> editorId, string name)
    {
        Assert.NotEmpty<ArgumentRequired>(editorId.Value, nameof(editorId));
        Assert.NotEmpty<ArgumentRequired>(name, nameof(name));

        Apply(new WorkgroupContextNameSetV1(Id, editorId, name));
    }

    private void When(WorkgroupContextNameSetV1 setName)
    {
        Name = setName.Name;
    }

    /// <summary>
    /// Color is not checked, so a null or empty color is recorded as given.
    /// </summary>
    public void SetColor(Id<User> editorId, string color)
    {
        Assert.NotEmpty<ArgumentRequired>(editorId.Value, nameof(editorId));

        Apply(new WorkgroupContextColorSetV1(Id, editorId, color));
    }

    private void When(WorkgroupContextColorSetV1 contextColorSet)
    {
        Color = contextColorSet.Color;
    }

    /// <summary>
    /// Returns false without recording an event when the issue is already in the set; true means an
    /// attach event was applied.
    /// </summary>
    public bool AttachIssue(Id<User> editorId, Id<Issue> issueId)
    {
        Assert.NotEmpty<ArgumentRequired>(editorId.Value, nameof(editorId));
        Assert.NotEmpty<ArgumentRequired>(issueId.Value, nameof(issueId));

        if (IsIssueAlreadyAttached(issueId))
        {
            return false;
        }

        // Name and Color are copied into the event as they are at this moment.
        Apply(new IssueAttachedToWorkgroupContextV1(editorId, Id, issueId, WorkgroupId, Name, Color));

        return true;
    }

    private void When(IssueAttachedToWorkgroupContextV1 issueAttached)
    {
        _attachedIssuesIds.Add(issueAttached.IssueId);
    }

    public void DetachIssue(Id<User> editorId, Id<Issue> issueId)
    {
        Assert.NotEmpty<ArgumentRequired>(editorId.Value, nameof(editorId));
        Assert.NotEmpty<ArgumentRequired>(issueId.Value, nameof(issueId));

        // There is no check that the issue is attached; the handler's Remove does nothing for an
        // id that is not in the set.
        Apply(new IssueDetachedFromWorkgroupContextV1(Id, issueId, WorkgroupId, editorId));
    }

    private void When(IssueDetachedFromWorkgroupContextV1 issueDetached)
    {
        _attachedIssuesIds.Remove(issueDetached.IssueId);
    }

    public void Delete(Id<User> editorId)
    {
        Assert.NotEmpty<ArgumentRequired>(editorId.Value, nameof(editorId));

        // Iterates over a copy because each applied detach removes its id from _attachedIssuesIds,
        // which would otherwise change the set during enumeration.
        foreach (var issueId in _attachedIssuesIds.ToList())
        {
            DetachIssue(editorId, issueId);
        }

        Apply(new WorkgroupContextDeletedV1(Id, WorkgroupId, editorId));
    }

    private void When(WorkgroupContextDeletedV1 contextDeleted)
    {
        IsDeleted = true;
        // The deletion time comes from the event's OccuredAt, so replay gives the recorded time
        // rather than the current one.
        DeletedAt = contextDeleted.OccuredAt;
    }

    private bool IsIssueAlreadyAttached(Id<Issue> issueId)
    {
        return _attachedIssuesIds.Contains(issueId);
    }
}
