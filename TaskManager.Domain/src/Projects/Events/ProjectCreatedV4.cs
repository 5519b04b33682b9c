/*
 * Marked IInitializeStream, it records a project's creation with the creator and a copy of one
 * issue's fields, including its watchers and the assignee invitation flag. One public constructor
 * reads those fields from a ProjectIssueData. The other takes each value separately and clones the
 * common DomainEvent data from sourceEvent. Both public constructors turn a null watcher list into
 * an empty array.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects.Events;

public class ProjectCreatedV4 : DomainEvent, IInitializeStream
{
    public Id<Project> Id { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string IssueTitle { get; protected set; }
    public Id<User> IssueRequesterId { get; protected set; }
    public Id<User> IssueAssigneeId { get; protected set; }
    public Id<User>? IssuePendingAssigneeId { get; protected set; }
    /// <summary>
    /// This property has no initializer, so the protected parameterless constructor leaves it null.
    /// Only the two public constructors guarantee a non-null collection.
    /// </summary>
    public IReadOnlyCollection<Id<User>> Watchers { get; protected set; }
    public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
    public ProjectIssueState IssueState { get; protected set; }
    public DateOnly? IssueDueDate { get; protected set; }
    public bool IssueHasHelpRequested { get; protected set; }
    public bool IssueHasAssigneeInvitation { get; protected set; }

    /// <summary>
    /// Copies the issue fields from issue. If issue.Watchers is null, Watchers becomes an empty
    /// array, giving Watchers.Count == 0. Otherwise the same collection reference is kept.
    /// </summary>
    public ProjectCreatedV4(
        Id<Project> id,
        Id<User> creatorId,
        ProjectIssueData issue)
    {
        Id = id;
        CreatorId = creatorId;
        IssueId = issue.Id;
        IssueTitle = issue.Title;
        IssueRequesterId = issue.RequesterId;
        IssueAssigneeId = issue.AssigneeId;
        IssuePendingAssigneeId = issue.PendingAssigneeId;
        IssueWorkgroupId = issue.WorkgroupId;
        IssueState = issue.State;
        IssueDueDate = issue.DueDate;
        IssueHasHelpRequested = issue.IsHelpRequested;
        IssueHasAssigneeInvitation = issue.HasAssigneeInvitation;
        Watchers = issue.Watchers ?? Array.Empty<Id<User>>();
    }

    /// <summary>
    /// Unlike the ProjectIssueData constructor, this one takes the common DomainEvent data from
    /// sourceEvent through CloneCommonProperties before it assigns the arguments.
    /// </summary>
    public ProjectCreatedV4(
        Id<Project> id,
        Id<User> creatorId,
        Id<Issue> issueId,
        string issueTitle,
        Id<User> issueRequesterId,
        Id<User> issueAssigneeId,
        Id<User>? issuePendingAssigneeId,
        Id<Workgroup>? issueWorkgroupId,
        ProjectIssueState issueState,
        DateOnly? issueDueDate,
        bool issueHasHelpRequested,
        bool issueHasAssigneeInvitation,
        IReadOnlyCollection<Id<User>> watchers,
        IDomainEvent sourceEvent)
    {
        CloneCommonProperties(sourceEvent);
        Id = id;
        CreatorId = creatorId;
        IssueId = issueId;
        IssueTitle = issueTitle;
        IssueRequesterId = issueRequesterId;
        IssueAssigneeId = issueAssigneeId;
        IssuePendingAssigneeId = issuePendingAssigneeId;
        IssueWorkgroupId = issueWorkgroupId;
        IssueState = issueState;
        IssueDueDate = issueDueDate;
        IssueHasHelpRequested = issueHasHelpRequested;
        IssueHasAssigneeInvitation = issueHasAssigneeInvitation;
        Watchers = watchers ?? Array.Empty<Id<User>>();
    }

    /// <summary>
    /// Sets nothing, so Id, IssueTitle, Watchers and every other property keep their default
    /// values.
    /// </summary>
    protected ProjectCreatedV4()
    {
    }
}
