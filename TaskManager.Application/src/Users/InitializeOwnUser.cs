/*
 * Command to set up the signed-in user's own account; the public constructor copies the source and
 * device ids from the command source, and every other property is set afterwards.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class InitializeOwnUser : Command
{
	public InitializeOwnUser(ICommandSource commandSource)
	{
		SourceId = commandSource.SourceId;
		SourceDeviceId = commandSource.DeviceId;
	}

	protected InitializeOwnUser() { }

	public bool HasEmailConfirmed { get; set; }
	public string DisplayName { get; set; }
	public Id<Domain.Users.User> UserId { get; set; }
	public string Email { get; set; }
	public long AccountId { get; set; }
	public string KnownLanguage { get; set; }
	public string TimeZone { get; set; }
}
