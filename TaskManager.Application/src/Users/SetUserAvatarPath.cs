/*
 * Command assigning a new avatar path to one user.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class SetUserAvatarPath: Command
{
    public Id<Domain.Users.User> UserId { get; set; }
    public string AvatarPath { get; set; }
}
