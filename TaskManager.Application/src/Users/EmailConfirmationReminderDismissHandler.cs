/*
 * Dismisses the email confirmation reminder for the command's user and saves the user; a user that
 * cannot be found is skipped silently.
 */
using JetBrains.Annotations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class EmailConfirmationReminderDismissHandler : IHandleCommand<EmailConfirmationReminderDismiss>
{
    private readonly IUsersRepository _usersRepository;
    public EmailConfirmationReminderDismissHandler(
        IUsersRepository usersRepository
    )
    {
        _usersRepository = usersRepository;
    }

    public void Handle(EmailConfirmationReminderDismiss command)
    {
        var user = _usersRepository.GetById(command.UserId);
        if (user == null)
        {
            return;
        }

        // The dismissal returns no flag, so the save below always follows it.
        user.DismissEmailConfirmationRemider();
        _usersRepository.Save(user, command);
  }
}
