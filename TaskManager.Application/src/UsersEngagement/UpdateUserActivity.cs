/*
 * Command reporting a user's latest activity time for engagement tracking.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class UpdateUserActivity : Command
{
    public Id<User> UserId { get; set; }
    public DateTime LastActivityDate { get; set; }
}
