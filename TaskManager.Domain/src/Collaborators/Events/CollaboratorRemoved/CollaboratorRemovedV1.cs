/*
 * Event recording a removed collaborator, with its user and display name. DisplayName has a
 * private setter, unlike the protected id setters.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;

public class CollaboratorRemovedV1 : DomainEvent
{
    protected CollaboratorRemovedV1()
    { }

    public CollaboratorRemovedV1(Id<Collaborator> id, Id<User> userId, ICollaboratorDisplayName displayName)
    {
        Id = id;
        UserId = userId;
        DisplayName = displayName;
    }

    public Id<Collaborator> Id { get; protected set; }
    public Id<User> UserId { get; protected set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }
}
