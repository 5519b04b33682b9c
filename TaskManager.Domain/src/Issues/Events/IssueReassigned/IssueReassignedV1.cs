using System;
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReassigned;

/// <summary>
/// Reassignment event that also changes remote list assignation. It keeps the original assignee
/// apart from the target assignee.
/// </summary>
public class IssueReassignedV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    /// <summary>
    /// ID of the Issue which is subject of the reassign operation.
    /// </summary>
    public Id<Issue> IssueId { get; protected set; } = null!;

    /// <summary>
    /// ID of the user who created the issue
    /// </summary>
    public Id<User> IssueCreatorId { get; protected set; } = null!;

    /// <summary>
    /// ID of collaborator who was the original assignee of the issue without reassigns operaitons
    /// </summary>
    public Id<User> OriginalAssigneeId { get; protected set; } = null!;

    /// <summary>
    /// ID of collaborator who should be the assignee after the reassign operation.
    /// </summary>
    public Id<User> TargetAssigneeId { get; protected set; } = null!;

    /// <summary>
    /// State of the issue being reassigned
    /// </summary>
    public IssueState State { get; protected set; }

    /// <summary>
    /// The only constructor, and it is obsolete, so instances come from deserialization only.
    /// </summary>
    [Obsolete] protected IssueReassignedV1() { }

    /// <summary>
    /// Exposes IssueId through the issue-event interface.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
