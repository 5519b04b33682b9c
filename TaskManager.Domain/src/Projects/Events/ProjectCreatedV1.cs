/*
 * Marked IInitializeStream, it records a project's creation along with the creator and one issue's
 * title, requester, assignee, pending assignee, workgroup, state, due date and help flag. The
 * Obsolete attribute points callers to ProjectCreatedV4. Its only constructor is protected, so
 * only subclasses can build one.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects.Events;

[Obsolete("Use ProjectCreatedV4")]
public class ProjectCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<Project> Id { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string IssueTitle { get; protected set; }
    public Id<User> IssueRequesterId { get; protected set; }
    public Id<User> IssueAssigneeId { get; protected set; }
    public Id<User>? IssuePendingAssigneeId { get; protected set; }
    public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
    /// <summary>
    /// Typed as IssueState, whereas ProjectCreatedV3 and ProjectCreatedV4 use ProjectIssueState.
    /// </summary>
    public IssueState IssueState { get; protected set; }
    public DateOnly? IssueDueDate { get; protected set; }
    public bool IssueHasHelpRequested { get; protected set; }

    protected ProjectCreatedV1() { }
}
