/*
 * Records, as a DomainEvent, an issue placed under a parent issue in a project, with a copy of the
 * issue's title, requester, assignee, pending people, workgroup, state, due date, help flag and
 * sort order. Its only constructor is protected, so only subclasses can create one, and the
 * protected setters keep outside code from changing any value.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects.Events;

public class IssueAttachedToProjectV2 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> ParentIssueId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string IssueTitle { get; protected set; }
    public Id<User> IssueRequesterId { get; protected set; }
    /// <summary>
    /// May be null when no pending requester is recorded, while IssueRequesterId itself is not
    /// declared nullable.
    /// </summary>
    public Id<User>? IssuePendingRequesterId { get; protected set; }
    public Id<User> IssueAssigneeId { get; protected set; }
    public Id<User>? IssuePendingAssigneeId { get; protected set; }
    public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
    public IssueState IssueState { get; protected set; }
    public DateOnly? IssueDueDate { get; protected set; }
    public bool IssueHasHelpRequested { get; protected set; }
    public int SortOrder { get; protected set; }

    protected IssueAttachedToProjectV2() { }
}
