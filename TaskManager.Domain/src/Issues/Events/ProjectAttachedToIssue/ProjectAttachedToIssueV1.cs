/*
 * Domain event holding issue, editor and project ids, all set by its public constructor. It
 * derives only from DomainEvent and declares no extra interfaces.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.ProjectAttachedToIssue;

public class ProjectAttachedToIssueV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> EditorId { get; protected set; }

    public Id<Project> ProjectId { get; protected set; }

    public ProjectAttachedToIssueV1(Id<Issue> issueId, Id<User> editorId, Id<Project> projectId)
    {
        IssueId = issueId;
        EditorId = editorId;
        ProjectId = projectId;
    }

    /// <summary>
    /// Parameterless form for subclasses or reflection; the ids stay at their defaults.
    /// </summary>
    protected ProjectAttachedToIssueV1()
    {
    }
}
