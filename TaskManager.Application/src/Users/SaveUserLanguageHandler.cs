/*
 * Saves the command's language and last-used time on the user; a missing user is skipped, and
 * otherwise the user is saved every time.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class SaveUserLanguageHandler : IHandleCommand<SaveUserKnownLanguage>
{
    private readonly IUsersRepository _users;

    public SaveUserLanguageHandler(IUsersRepository users)
    {
        _users = users;
    }

    public void Handle(SaveUserKnownLanguage command)
    {
        var user = _users.GetById(command.UserId);

        if (user == null)
        {
            return;
        }

        user.SaveKnownLanguage(command.Language, command.LastUsed);

        _users.Save(user, command);
    }
}
