/*
 * Switches a user's avatar variant by name and saves only when the user reports a change; an
 * unknown user id returns early.
 */
using JetBrains.Annotations;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class SetUserAvatarVariantHandler : IHandleCommand<SetUserAvatarVariant>
{
    readonly IUsersRepository _users;

    public SetUserAvatarVariantHandler(
        IUsersRepository users
    )
    {
        _users = users;
    }

    public void Handle(SetUserAvatarVariant command)
    {
        var user = _users.GetById(command.UserId);
        if (user == null) 
            return;
        
        // The raw variant name is wrapped as an AvatarVariant value before it is handed to the
        // user.
        var avatarVariant = new AvatarVariant(command.VariantName);
        var changed = user.SetAvatarVariant(avatarVariant);

        if (changed)
        {
            _users.Save(user, command);
        }
    }
}
