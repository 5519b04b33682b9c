/*
 * Switches a user's engagement prompt back on and saves the record; the user clock is passed in so
 * the engagement can work from the user's local time.
 */
using JetBrains.Annotations;
using TaskManager.Common.Date;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

[UsedImplicitly]
public class TurnOnEngagementPromptHandler: IHandleCommand<TurnOnEngagementPrompt>
{
    private readonly IUsersEngagementRepository _usersEngagement;
    private readonly IHandleUserLocalTime _userClock;

    public TurnOnEngagementPromptHandler(
        IUsersEngagementRepository usersEngagement,
        IHandleUserLocalTime userClock
    )
    {
        _usersEngagement = usersEngagement;
        _userClock = userClock;
    }

    public void Handle(TurnOnEngagementPrompt command)
    {
        var userEngagement = _usersEngagement.GetByUserId(command.UserId);
        // The record is used without a null check, so it must exist.
        userEngagement.TurnOnPrompt(_userClock);
        _usersEngagement.Save(userEngagement, command);
    }
}
