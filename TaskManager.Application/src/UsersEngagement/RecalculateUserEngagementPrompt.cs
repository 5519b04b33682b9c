/*
 * Command naming the user whose engagement prompt should be recalculated.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class RecalculateUserEngagementPrompt: Command
{
	public Id<User> UserId { get; set; }
}
