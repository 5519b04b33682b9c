/*
 * Event recording a restored collaborator with its user and display name. DisplayName has a
 * private setter while the two ids have protected ones.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;

public class CollaboratorRestoredV1 : DomainEvent
{
    protected CollaboratorRestoredV1()
    { }

    public CollaboratorRestoredV1(Id<Collaborator> id, Id<User> userId, ICollaboratorDisplayName displayName)
    {
        Id = id;
        UserId = userId;
        DisplayName = displayName;
    }

    public Id<Collaborator> Id { get; protected set; }
    public Id<User> UserId { get; protected set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }
}
