/*
 * Event-sourced aggregate for a named, colored context that belongs to one owner and tracks which
 * issues are attached to it. Each public operation checks its arguments, then passes a versioned
 * event to Apply. The private When overloads are the only place where the properties and the
 * attached-issue set change. Delete is built on DetachIssue, and AttachIssue reads the set that
 * the When handlers maintain.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts.Events;
using TaskManager.Domain.Contexts.Events.ContextColorSet;
using TaskManager.Domain.Contexts.Events.ContextCreated;
using TaskManager.Domain.Contexts.Events.ContextNameSet;
using TaskManager.Domain.Contexts.Events.IssueAttachedToContext;
using TaskManager.Domain.Contexts.Events.IssueDetachedFromContext;
using TaskManager.Domain.Contexts.Events.IssueReattachedToContext;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Contexts;

public class Context : EventSourcedEntity<Context>, IAggregateRoot
{
    public override Id<Context> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }
    /// <summary>
    /// IsDeleted and DeletedAt change only when a ContextDeletedV1 is handled, and nothing in this
    /// class resets them.
    /// </summary>
    public bool IsDeleted { get; protected set; }
    public DateTime? DeletedAt { get; protected set; }

    /// <summary>
    /// Holds the ids of the issues attached now. Because it is a HashSet, one id is stored only
    /// once, and AttachIssue can use it to refuse a repeat.
    /// </summary>
    private readonly HashSet<Id<Issue>> _attachedIssuesIds = new();


    /// <summary>
    /// Hands past events and the stream version to the base class and runs none of the argument
    /// checks in the other constructors.
    /// </summary>
    public Context(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// A context created with no color.
    /// </summary>
    public Context(Id<Context> id, Collaborator owner, string name)
        : this(id, owner, name, null!)
    {
    }

    public Context(
        Id<Context> id,
        Collaborator owner,
        string name,
        string color)
    {
        // Assert rejects an empty id value, a null owner or an empty name. Color is not checked,
        // so the null passed by the three-argument constructor is accepted.
        Assert.NotEmpty<ArgumentRequired>(id.Value, nameof(id));
        Assert.ArgumentNotNull<ArgumentRequired>(owner, nameof(owner));
        Assert.NotEmpty<ArgumentRequired>(name, nameof(name));

        // Only the owner's UserId goes into the event, not the Collaborator object.
        Apply(new ContextCreatedV2(id, owner.UserId, name, color));
    }

    /// <summary>
    /// Leaves IsDeleted false and the attached set empty. Later events fill them in.
    /// </summary>
    private void When(ContextCreatedV2 contextCreated)
    {
        Id = contextCreated.Id;
        Name = contextCreated.Name;
        OwnerId = contextCreated.OwnerId;
        Color = contextCreated.Color;
    }


    public void SetName(Collaborator collaborator, string name)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));
        Assert.NotEmpty<ArgumentRequired>(name, nameof(name));

        // Only the owner can rename the context. For any other caller the method returns without
        // an event or an exception, so the name stays as it was.
        if (collaborator.UserId != OwnerId)
            return;

        Apply(new ContextNameSetV1(Id, collaborator, name));
    }
    
    private void When(ContextNameSetV1 setName)
    {
        Name = setName.Name;
    }

    
    public void SetColor(Collaborator collaborator, string color)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));

        // There is no owner check and no check on color here, so any collaborator can set it,
        // including to null or empty.
        Apply(new ContextColorSetV1(Id, collaborator.UserId, color));
    }

    private void When(ContextColorSetV1 contextColorSet)
    {
        Color = contextColorSet.Color;
    }


    public bool AttachIssue(
        Collaborator collaborator,
        Id<Issue> issueId)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));
        Assert.NotEmpty<ArgumentRequired>(issueId.Value, nameof(issueId));


        // Example: attaching issue A returns true the first time. A second call with A finds it in
        // the set and returns false without an event.
        if (IsIssueAlreadyAttached(issueId))
            return false;

        // Copies the context's current Color and Name into the event. Color comes before name, as
        // the V2 constructor expects, and a swap would still compile because both are strings.
        Apply(new IssueAttachedToContextV2(
            collaborator.UserId, Id, issueId,
            Color,
            Name)
        );

        return true;
    }

    private void When(IssueAttachedToContextV2 issueAttachedToContext)
    {
        _attachedIssuesIds.Add(issueAttachedToContext.IssueId);
    }

    /// <summary>
    /// Replaying an IssueReattachedToContextV1 leaves every property and the attached set
    /// unchanged.
    /// </summary>
    private void When(IssueReattachedToContextV1 c)
    {
        // no longer use this method
    }


    public void DetachIssue(Collaborator collaborator, Id<Issue> issueId)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));
        Assert.NotEmpty<ArgumentRequired>(issueId.Value, nameof(issueId));
        
        // Records the event without checking that the issue is attached. For an id that isn't in
        // the set, Remove finds nothing and state is unchanged.
        Apply(new IssueDetachedFromContextV1(collaborator, Id, issueId));
    }

    private void When(IssueDetachedFromContextV1 issueDetachedFromContext)
    {
        _attachedIssuesIds.Remove(issueDetachedFromContext.IssueId);
    }


    public void Delete(Collaborator collaborator)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));

        // clear out attached issues
        foreach (var issueId in new List<Id<Issue>>(_attachedIssuesIds))
        {
            // Walks a copy because each detach removes from _attachedIssuesIds, and changing a
            // HashSet during foreach throws. For example, two attached issues give two detach
            // events followed by one delete event.
            DetachIssue(collaborator, issueId);
        }

        Apply(new ContextDeletedV1(Id, collaborator.UserId));
    }
    
    private void When(ContextDeletedV1 contextDeleted)
    {
        IsDeleted = true;
        // Takes the time from the event's OccuredAt, spelled that way in the event.
        DeletedAt = contextDeleted.OccuredAt;
    }
    
    
    private bool IsIssueAlreadyAttached(Id<Issue> issueId)
    {
        return _attachedIssuesIds.Contains(issueId);
    }
}
