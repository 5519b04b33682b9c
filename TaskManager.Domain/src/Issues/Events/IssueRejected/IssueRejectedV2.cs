using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRejected;

/// <summary>
/// Splits V1's CollaboratorId into the new assignee and the rejecting assignee. Only the
/// parameterless constructor exists, so instances come from deserialization.
/// </summary>
public class IssueRejectedV2 : DomainEvent, IIssueEvent
{
    /// <summary>
    /// ID of the collaborator to whom this issue is assigned.
    /// </summary>
    public Id<User> NewAssigneeId { get; protected set; } = null!;

    /// <summary>
    /// ID of the collaborator performing the rejection.
    /// </summary>
    public Id<User> RejectingAssigneeId { get; protected set; } = null!;

    /// <summary>
    /// State of the issue after the rejection.
    /// </summary>
    public IssueState State { get; protected set; }

    /// <summary>
    /// ID of the issue being rejected
    /// </summary>
    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueRejectedV2() { }

    /// <summary>
    /// Exposes IssueId through the issue-event interface.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;

}
