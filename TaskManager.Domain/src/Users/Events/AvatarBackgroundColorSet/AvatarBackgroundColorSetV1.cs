/*
 * Event holding a user id, owner id and colour hex string for an avatar background. Its only
 * constructor is protected and parameterless, so nothing here creates it with values.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.AvatarBackgroundColorSet;

public class AvatarBackgroundColorSetV1 : DomainEvent
{
    public Id<User> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }
    public string ColorHex { get; protected set; }

    protected AvatarBackgroundColorSetV1() { }
}
