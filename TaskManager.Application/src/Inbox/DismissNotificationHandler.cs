/*
 * Loads the user's inbox and asks it to dismiss the notification. The inbox is saved only when
 * DismissNotification returns true, so a false result writes nothing.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Inbox;

public class DismissNotificationHandler : IHandleCommand<DismissNotification>
{
    public DismissNotificationHandler(IInboxRepository inboxRepository)
    {
        _inboxRepository = inboxRepository;
    }
    
    public void Handle(DismissNotification command)
    {
        var inbox = _inboxRepository.GetForUser(command.UserId);
        if (inbox.DismissNotification(command.NotificationId))
            _inboxRepository.Save(inbox, command);
    }
    
    private readonly IInboxRepository _inboxRepository;
}
