/*
 * Sets a user's avatar path: it loads the user's collaborator and the user by the same id, hands
 * both the collaborator and the new path to the user, and saves the user without checking whether
 * anything changed.
 */
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class SetUserAvatarPathHandler: IHandleCommand<SetUserAvatarPath>
{
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUsersRepository _users;

    public SetUserAvatarPathHandler(
        ICollaboratorsRepository collaborators,
        IUsersRepository users
    )
    {
        _collaborators = collaborators;
        _users = users;
    }

    public void Handle(SetUserAvatarPath command)
    {
        var collaborator = _collaborators.GetByUserId(command.UserId);
        var user = _users.GetById(command.UserId);
        user.SetAvatarPath(collaborator, command.AvatarPath);
        _users.Save(user, command);
    }
}
