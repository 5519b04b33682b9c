/*
 * Command asking to switch a user's engagement prompt back on.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class TurnOnEngagementPrompt : Command
{
    public Id<User> UserId { get; set; }
}
