/*
 * Records that a project was opened by the given editor. Both ids are set once by the public
 * constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectOpenedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    protected ProjectOpenedV1()
    {
    }

    public ProjectOpenedV1(Id<Project> projectId, Id<User> editorId)
    {
        ProjectId = projectId;
        EditorId = editorId;
    }
}
