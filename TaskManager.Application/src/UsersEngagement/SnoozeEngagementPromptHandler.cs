/*
 * Snoozes a user's engagement prompt and saves the engagement record; the record is expected to
 * exist, since it is used without a null check.
 */
using JetBrains.Annotations;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

[UsedImplicitly]
public class SnoozeEngagementPromptHandler: IHandleCommand<SnoozeEngagementPrompt>
{
    private readonly IUsersEngagementRepository _usersEngagement;

    public SnoozeEngagementPromptHandler(
        IUsersEngagementRepository usersEngagement
    )
    {
        _usersEngagement = usersEngagement;
    }

    public void Handle(SnoozeEngagementPrompt command)
    {
        var userEngagement = _usersEngagement.GetByUserId(command.UserId);
        // Only the date part of SnoozeUntil is kept: a value of 18:30 on some day snoozes until
        // that day, and the time is dropped.
        userEngagement.SnoozePrompt(DateOnly.ExtractFromDatetime(command.SnoozeUntil));
        _usersEngagement.Save(userEngagement, command);
    }
}
