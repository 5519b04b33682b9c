/*
 * Marked IInitializeStream, it records the creation of a ProjectVisibility entry that links a
 * project to an owner user. Id identifies that entry, not the project, and the public constructor
 * sets it together with the other two values.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectVisibilityCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<ProjectVisibility> Id { get; protected set; }
    public Id<Project> ProjectId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }

    public ProjectVisibilityCreatedV1(Id<ProjectVisibility> id, Id<Project> projectId, Id<User> ownerUserId)
    {
        Id = id;
        ProjectId = projectId;
        OwnerUserId = ownerUserId;
    }

    protected ProjectVisibilityCreatedV1()
    {
    }
}
