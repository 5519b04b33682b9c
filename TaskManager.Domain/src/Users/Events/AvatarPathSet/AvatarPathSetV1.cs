/*
 * Event recording an avatar path set for a user. It carries the user id, an owner id and the path
 * string, and its constructor copies each one as given.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.AvatarPathSet;

public class AvatarPathSetV1 : DomainEvent
{
    public Id<User> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }
    public string AvatarPath { get; protected set; }

    protected AvatarPathSetV1() { }

    public AvatarPathSetV1(Id<User> id, Id<User> ownerId, string avatarPath)
    {
        Id = id;
        OwnerId = ownerId;
        AvatarPath = avatarPath;
    }
}
