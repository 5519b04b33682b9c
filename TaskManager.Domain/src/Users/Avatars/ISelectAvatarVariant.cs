/*
 * Declares how an avatar variant is chosen for a user, whether virtual or not.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Users.Avatars {
    public interface ISelectAvatarVariant {
        AvatarVariant Select(Id<User> userId, bool forVirtualUser);
    }
}
