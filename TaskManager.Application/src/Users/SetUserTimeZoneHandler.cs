/*
 * Applies a time zone to the command's user and saves only when SetTimeZone returns true; an
 * unknown user is ignored.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class SetUserTimeZoneHandler : IHandleCommand<SetUserTimeZone>
{
    private readonly IUsersRepository _users;

    public SetUserTimeZoneHandler(IUsersRepository users)
    {
        _users = users;
    }

    public void Handle(SetUserTimeZone command)
    {
        var user = _users.GetById(command.UserId);
        if (user == null) return;

        if (user.SetTimeZone(command.TimeZone))
        {
            _users.Save(user, command);
        }
    }
}
