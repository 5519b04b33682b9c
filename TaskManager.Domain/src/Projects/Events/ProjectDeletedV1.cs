/*
 * Records that an editor deleted a project, and carries RootIssueId, the root issue id supplied by
 * the caller. The public constructor sets all three values once.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectDeletedV1 : DomainEvent
{
    public Id<Project> Id { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> RootIssueId { get; protected set; }

    public ProjectDeletedV1(
        Id<Project> id,
        Id<User> editorId,
        Id<Issue> rootIssueId)
    {
        Id = id;
        EditorId = editorId;
        RootIssueId = rootIssueId;
    }

    protected ProjectDeletedV1()
    {
    }
}
