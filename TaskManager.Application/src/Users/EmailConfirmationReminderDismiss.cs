/*
 * Command asking to dismiss the email confirmation reminder for one user.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class EmailConfirmationReminderDismiss : Command
{
    public Id<User> UserId { get; set; }
}
