/*
 * Command saying that a user was asked for a review, when it happened, and on which device and app
 * platform.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class LogReviewPrompted: Command
{
	public Id<User> UserId { get; set; }
	public DateTime PromptDate { get; set; }
	public string DeviceUuid { get; set; }
	public string AppPlatform { get; set; }
}
