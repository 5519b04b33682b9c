/*
 * Defines the events that record a workgroup context's lifecycle: creation, renaming, recoloring,
 * attaching and detaching issues, and deletion. Each event keeps its payload in properties with
 * protected setters, filled by a public constructor; a protected parameterless constructor allows
 * building one without arguments. Overloads that take a source event first set the payload through
 * the chained constructor, then call CloneCommonProperties to copy the shared DomainEvent
 * properties from that event. The created and deleted events also carry the IInitializeStream and
 * IRemoveStream markers.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.WorkgroupContexts.Events;

/// <summary>
/// Starts a context's stream. Color may be null when the context is created without one.
/// </summary>
public class WorkgroupContextCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<WorkgroupContext> Id { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }

    protected WorkgroupContextCreatedV1()
    {
    }

    public WorkgroupContextCreatedV1(Id<WorkgroupContext> id, Id<Workgroup> workgroupId, Id<User> creatorId, string name, string color)
    {
        Id = id;
        WorkgroupId = workgroupId;
        CreatorId = creatorId;
        Name = name;
        Color = color;
    }

    public WorkgroupContextCreatedV1(Id<WorkgroupContext> id, Id<Workgroup> workgroupId, Id<User> creatorId, string name, string color, IDomainEvent sourceEvent) : this(id, workgroupId, creatorId, name, color)
    {
        CloneCommonProperties(sourceEvent);
    }
}

/// <summary>
/// Carries only the editor and the new name. Unlike the color event, it has no overload that copies
/// common properties from a source event.
/// </summary>
public class WorkgroupContextNameSetV1 : DomainEvent
{
    public Id<WorkgroupContext> Id { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public string Name { get; protected set; }

    protected WorkgroupContextNameSetV1()
    {
    }

    public WorkgroupContextNameSetV1(Id<WorkgroupContext> id, Id<User> editorId, string name)
    {
        Id = id;
        EditorId = editorId;
        Name = name;
    }
}

/// <summary>
/// Color may be null or empty, since SetColor does not check it.
/// </summary>
public class WorkgroupContextColorSetV1 : DomainEvent
{
    public Id<WorkgroupContext> Id { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public string Color { get; protected set; }

    protected WorkgroupContextColorSetV1()
    {
    }

    public WorkgroupContextColorSetV1(Id<WorkgroupContext> id, Id<User> editorId, string color)
    {
        Id = id;
        EditorId = editorId;
        Color = color;
    }

    public WorkgroupContextColorSetV1(Id<WorkgroupContext> id, Id<User> editorId, string color, IDomainEvent sourceEvent) : this(id, editorId, color)
    {
        CloneCommonProperties(sourceEvent);
    }
}

/// <summary>
/// Holds the context's name and color as they were at attach time, along with its workgroup, so the
/// event alone describes the label applied to the issue.
/// </summary>
public class IssueAttachedToWorkgroupContextV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; }
    public Id<WorkgroupContext> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }

    protected IssueAttachedToWorkgroupContextV1() { }

    public IssueAttachedToWorkgroupContextV1(Id<User> userId, Id<WorkgroupContext> contextId, Id<Issue> issueId, Id<Workgroup> workgroupId, string name, string color)
    {
        UserId = userId;
        ContextId = contextId;
        IssueId = issueId;
        WorkgroupId = workgroupId;
        Name = name;
        Color = color;
    }

    public IssueAttachedToWorkgroupContextV1(Id<User> userId, Id<WorkgroupContext> contextId, Id<Issue> issueId, Id<Workgroup> workgroupId, string name, string color, IDomainEvent sourceEvent) : this(userId, contextId, issueId, workgroupId, name, color)
    {
        CloneCommonProperties(sourceEvent);
    }
}

/// <summary>
/// Identifies the link only by context, issue and workgroup, plus the editor; unlike the attach
/// event, it carries no name or color.
/// </summary>
public class IssueDetachedFromWorkgroupContextV1 : DomainEvent
{
    public Id<WorkgroupContext> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    protected IssueDetachedFromWorkgroupContextV1() { }

    public IssueDetachedFromWorkgroupContextV1(Id<WorkgroupContext> contextId, Id<Issue> issueId, Id<Workgroup> workgroupId, Id<User> editorId)
    {
        ContextId = contextId;
        IssueId = issueId;
        WorkgroupId = workgroupId;
        EditorId = editorId;
    }
}

/// <summary>
/// Ends the context's stream. WorkgroupContext.Delete records a detach event for each attached
/// issue before applying this one.
/// </summary>
public class WorkgroupContextDeletedV1 : DomainEvent, IRemoveStream
{
    public Id<WorkgroupContext> ContextId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    protected WorkgroupContextDeletedV1()
    {
    }

    public WorkgroupContextDeletedV1(Id<WorkgroupContext> contextId, Id<Workgroup> workgroupId, Id<User> editorId)
    {
        ContextId = contextId;
        WorkgroupId = workgroupId;
        EditorId = editorId;
    }
}
