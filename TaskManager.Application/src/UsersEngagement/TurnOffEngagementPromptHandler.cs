/*
 * Switches off a user's engagement prompt and saves the engagement record on every call; the
 * record is expected to exist, since it is used without a null check.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

[UsedImplicitly]
public class TurnOffEngagementPromptHandler : IHandleCommand<TurnOffEngagementPrompt>
{
    private readonly IUsersEngagementRepository _usersEngagement;

    public TurnOffEngagementPromptHandler(
        IUsersEngagementRepository usersEngagement
    )
    {
        _usersEngagement = usersEngagement;
    }

    public void Handle(TurnOffEngagementPrompt command)
    {
        var userEngagement = _usersEngagement.GetByUserId(command.UserId);
        userEngagement.TurnOffPrompt();
        _usersEngagement.Save(userEngagement, command);
    }
}
