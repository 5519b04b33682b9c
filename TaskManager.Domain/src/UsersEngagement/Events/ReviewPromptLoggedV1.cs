/*
 * Event logging a review prompt for a user at a given time. It is keyed by EngagementId rather
 * than Id like the sibling events, and it stores the nullable device identifier and app platform
 * exactly as passed.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class ReviewPromptLoggedV1 : DomainEvent
{
	public Id<UserEngagement> EngagementId { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime PromptDate { get; protected set; }
	public string? DeviceUuid { get; protected set; }
	public string? AppPlatform { get; protected set; }

	protected ReviewPromptLoggedV1()
	{
	}

	public ReviewPromptLoggedV1(Id<UserEngagement> engagementId, Id<User> userId, DateTime promptDate, string? deviceUuid, string? appPlatform)
	{
		EngagementId = engagementId;
		UserId = userId;
		PromptDate = promptDate;
		DeviceUuid = deviceUuid;
		AppPlatform = appPlatform;
	}
}
