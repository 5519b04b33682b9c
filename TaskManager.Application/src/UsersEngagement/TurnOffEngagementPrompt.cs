/*
 * Command asking to switch off a user's engagement prompt.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class TurnOffEngagementPrompt : Command
{
    public Id<User> UserId { get; set; }
}
