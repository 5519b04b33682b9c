/*
 * Publishes a CommandExecutionFailedMessage carrying the profile's user id, but only when the
 * reported commands include at least one with AttemptId 0 and a profile is present.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.EventSourcing.Commands;
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public class FailedCommandsObserver : INotifyWhenCommandExecutionFails
{
    private readonly TaskManager.Application.UserProfile _userProfile;
    private readonly IPublishMessage _messages;

    public FailedCommandsObserver(
        TaskManager.Application.UserProfile userProfile,
        IPublishMessage messages)
    {
        _userProfile = userProfile;
        _messages = messages;
    }

    public void Notify(IReadOnlyCollection<ICommand> commands)
    {
        // Example: attempt ids 0 and 2 lead to a publish, while 1 and 2 return silently; an empty
        // collection also returns, because All is true when there are no elements.
        if (commands.All(x => x.AttemptId != 0))
        {
            return;
        }

        if (_userProfile == null)
        {
            return;
        }
            
        _messages.Publish(new CommandExecutionFailedMessage((string)_userProfile.UserId));
    }
}
