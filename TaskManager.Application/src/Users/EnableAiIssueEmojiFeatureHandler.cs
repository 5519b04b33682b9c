/*
 * Turns on AI issue emojis for the command's user and saves the user; an unknown user id is
 * ignored without error.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class EnableAiIssueEmojiFeatureHandler : IHandleCommand<EnableAiIssueEmojiFeature>
{
    private readonly IUsersRepository _users;

    public EnableAiIssueEmojiFeatureHandler(IUsersRepository users)
    {
        _users = users;
    }

    public void Handle(EnableAiIssueEmojiFeature command)
    {
        var user = _users.GetById(command.UserId);

        if (user == null)
        {
            return;
        }

        user.EnableAiIssueEmojis();

        // The user is saved whether or not anything changed.
        _users.Save(user, command);
    }
}
