/*
 * Marked IInitializeStream, it records a project's creation with the creator and one issue's
 * fields. It adds the assignee invitation flag and types the state as ProjectIssueState. The
 * Obsolete attribute points to ProjectCreatedV4, and the only constructor is protected. It carries
 * no watcher list.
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
public class ProjectCreatedV3 : DomainEvent, IInitializeStream
{
    public Id<Project> Id { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string IssueTitle { get; protected set; }
    public Id<User> IssueRequesterId { get; protected set; }
    public Id<User>? IssuePendingRequesterId { get; protected set; }
    public Id<User> IssueAssigneeId { get; protected set; }
    public Id<User>? IssuePendingAssigneeId { get; protected set; }
    public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
    public ProjectIssueState IssueState { get; protected set; }
    public DateOnly? IssueDueDate { get; protected set; }
    public bool IssueHasHelpRequested { get; protected set; }
    public bool IssueHasAssigneeInvitation { get; protected set; }


    protected ProjectCreatedV3() { }
}
