/*
 * Returns the stored user for an id, or, when none is stored, builds a new virtual user from the
 * given display name and email. The short name and the avatar variant are computed on every call,
 * even when an existing user is returned.
 */
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;

namespace TaskManager.Application.Issues;

public class VirtualUsersService
{
    private readonly IUsersRepository _users;
    private readonly IBuildShortName _shortNameBuilder;
    private readonly ISelectAvatarVariant _avatarVariantSelector;
    private readonly UserProfile _userProfile;

    public VirtualUsersService(IUsersRepository users,
                               IBuildShortName shortNameBuilder,
                               ISelectAvatarVariant avatarVariantSelector,
                               UserProfile userProfile)
    {
        _users = users;
        _shortNameBuilder = shortNameBuilder;
        _avatarVariantSelector = avatarVariantSelector;
        _userProfile = userProfile;
    }

    public User GetOrCreate(Id<User> userId, string displayName, string email, AvatarVariant? avatarVariant)
    {
        var shortName = _shortNameBuilder.Build(displayName);

        // A caller-supplied avatar variant is used; otherwise the selector picks one for this user
        // id.
        avatarVariant ??= _avatarVariantSelector.Select(userId, true);
        
        // The new virtual user carries the current profile's UserId and is returned without being
        // saved here.
        return _users.GetById(userId) ?? User.CreateVirtual(userId, _userProfile.UserId, shortName, displayName, email, avatarVariant);
    }
}
