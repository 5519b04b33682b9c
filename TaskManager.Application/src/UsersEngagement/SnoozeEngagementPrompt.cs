/*
 * Command asking to hide a user's engagement prompt until a given point in time.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class SnoozeEngagementPrompt : Command
{
    public DateTime SnoozeUntil { get; set; }
    public Id<User> UserId { get; set; }
}
