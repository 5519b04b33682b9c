/*
 * Records an issue attached beneath ParentIssueId in a project, with a copy of the issue's fields,
 * including its watchers and the assignee invitation flag. One public constructor reads those
 * fields from a ProjectIssueData. The other takes each value separately, together with an existing
 * event whose common DomainEvent data it clones. None of the three constructors leaves Watchers
 * null. Unlike IssueAttachedToProjectV2, it keeps no pending requester and types IssueState as
 * ProjectIssueState.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects.Events;

public class IssueAttachedToProjectV3 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> ParentIssueId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string IssueTitle { get; protected set; }
    public Id<User> IssueRequesterId { get; protected set; }
    public Id<User> IssueAssigneeId { get; protected set; }
    public Id<User>? IssuePendingAssigneeId { get; protected set; }
    public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
    public ProjectIssueState IssueState { get; protected set; }
    public DateOnly? IssueDueDate { get; protected set; }
    public bool IssueHasHelpRequested { get; protected set; }
    public int SortOrder { get; protected set; }
    public bool IssueHasAssigneeInvitation { get; protected set; }
    /// <summary>
    /// The initializer makes Watchers an empty array even on the protected constructor path, so
    /// readers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyCollection<Id<User>> Watchers { get; protected set; } = Array.Empty<Id<User>>();

    protected IssueAttachedToProjectV3() { }

    /// <summary>
    /// Copies every issue field from issue. A null issue.Watchers becomes an empty array, so an
    /// issue without a watcher list gives Watchers.Count == 0. Otherwise the same collection
    /// reference is stored.
    /// </summary>
    public IssueAttachedToProjectV3(
        Id<Project> projectId,
        Id<User> editorId,
        Id<Issue> parentIssueId,
        ProjectIssueData issue)
    {
        ProjectId = projectId;
        EditorId = editorId;
        ParentIssueId = parentIssueId;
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
        SortOrder = issue.SortOrder;
    }

    public IssueAttachedToProjectV3(
        Id<Project> projectId,
        Id<User> editorId,
        Id<Issue> parentIssueId,
        Id<Issue> issueId,
        string issueTitle,
        Id<User> issueRequesterId,
        Id<User>? issuePendingRequesterId,
        Id<User> issueAssigneeId,
        Id<User>? issuePendingAssigneeId,
        Id<Workgroup>? issueWorkgroupId,
        ProjectIssueState state,
        DateOnly? issueDueDate,
        bool issueIsHelpRequested,
        bool issueHasAssigneeInvitation,
        int issueSortOrder,
        IDomainEvent @event)
    {
        CloneCommonProperties(@event);
        ProjectId = projectId;
        EditorId = editorId;
        ParentIssueId = parentIssueId;
        IssueId = issueId;
        IssueTitle = issueTitle;
        IssueRequesterId = issueRequesterId;
        IssueAssigneeId = issueAssigneeId;
        IssuePendingAssigneeId = issuePendingAssigneeId;
        IssueWorkgroupId = issueWorkgroupId;
        IssueState = state;
        IssueDueDate = issueDueDate;
        IssueHasHelpRequested = issueIsHelpRequested;
        IssueHasAssigneeInvitation = issueHasAssigneeInvitation;
        // On this path Watchers is always an empty array, because no argument carries watchers.
        Watchers = Array.Empty<Id<User>>();
        SortOrder = issueSortOrder;
    }
}
