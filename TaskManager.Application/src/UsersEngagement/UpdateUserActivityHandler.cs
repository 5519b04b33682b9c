/*
 * Passes a user's latest activity time to their engagement record and saves the record on every
 * call; the record must exist, since it is used without a null check.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

[UsedImplicitly]
public class UpdateUserActivityHandler : IHandleCommand<UpdateUserActivity>
{
    private readonly IUsersEngagementRepository _usersEngagement;

    public UpdateUserActivityHandler(IUsersEngagementRepository usersEngagement)
    {
        _usersEngagement = usersEngagement;
    }

    public void Handle(UpdateUserActivity command)
    {
        var userEngagement = _usersEngagement.GetByUserId(command.UserId);
        userEngagement.IncrementActivityDate(command.LastActivityDate);
        _usersEngagement.Save(userEngagement, command);
    }
}
