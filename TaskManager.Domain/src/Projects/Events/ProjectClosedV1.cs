/*
 * Records that a project was closed by the given editor. Both ids are set once by the public
 * constructor and cannot be changed from outside the class afterwards.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectClosedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    protected ProjectClosedV1()
    {
    }

    public ProjectClosedV1(Id<Project> projectId, Id<User> editorId)
    {
        ProjectId = projectId;
        EditorId = editorId;
    }
}
