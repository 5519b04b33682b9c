/*
 * Records a project hidden for an owner user. Id identifies a ProjectVisibility entry, separate
 * from ProjectId. All three values come from the public constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectHiddenV1 : DomainEvent
{
    public Id<ProjectVisibility> Id { get; protected set; }
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }

    public ProjectHiddenV1(Id<ProjectVisibility> id, Id<Project> projectId, Id<User> ownerUserId)
    {
        Id = id;
        ProjectId = projectId;
        OwnerUserId = ownerUserId;
    }

    protected ProjectHiddenV1()
    {
    }
}
