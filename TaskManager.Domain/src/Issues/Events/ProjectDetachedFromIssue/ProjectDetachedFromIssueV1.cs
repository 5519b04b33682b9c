/*
 * Domain event holding issue, editor and project ids set by its public constructor. Through its
 * interfaces it is treated as an issue event that also affects remote issue list assignations.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.ProjectDetachedFromIssue;

public class ProjectDetachedFromIssueV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> EditorId { get; protected set; }

    public Id<Project> ProjectId { get; protected set; }

    public ProjectDetachedFromIssueV1(
        Id<Issue> issueId,
        Id<User> editorId,
        Id<Project> projectId)
    {
        IssueId = issueId;
        EditorId = editorId;
        ProjectId = projectId;
    }

    /// <summary>
    /// Parameterless form for subclasses or reflection; the ids stay at their defaults until set.
    /// </summary>
    protected ProjectDetachedFromIssueV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
