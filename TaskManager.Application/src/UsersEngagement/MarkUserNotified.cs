/*
 * Command saying that a user was sent an engagement notification on the given date.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class MarkUserNotified : Command
{
	public DateTime NotificationDate { get; set; }
	public Id<User> UserId { get; set; }
}
