/*
 * Event recording that an editor set a user's avatar variant. EditorId and UserId are stored
 * separately, so the editor need not be the user. The variant is kept as the AvatarVariant record.
 */
using TaskManager.Common;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.AvatarVariantSet;

public class AvatarVariantSetV1 : DomainEvent
{
    public Id<User> EditorId { get; protected set; }
    public Id<User> UserId { get; protected set; }
    public AvatarVariant AvatarVariant { get; protected set; }

    protected AvatarVariantSetV1() { }

    public AvatarVariantSetV1(Id<User> editorId, Id<User> userId, AvatarVariant avatarVariant)
    {
        EditorId = editorId;
        UserId = userId;
        AvatarVariant = avatarVariant;
    }
}
