/*
 * Records a project marked visible for an owner user. Id identifies a ProjectVisibility entry,
 * separate from ProjectId, and the public constructor sets all three values once.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectMarkedAsVisibleV1 : DomainEvent
{
    public Id<ProjectVisibility> Id { get; protected set; }
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }

    public ProjectMarkedAsVisibleV1(Id<ProjectVisibility> id, Id<Project> projectId, Id<User> ownerUserId)
    {
        Id = id;
        ProjectId = projectId;
        OwnerUserId = ownerUserId;
    }

    protected ProjectMarkedAsVisibleV1()
    {
    }
}
