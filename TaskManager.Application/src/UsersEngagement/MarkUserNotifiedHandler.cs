/*
 * Records a notification date on a user's engagement record, and saves the record only when the
 * record reports a change.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class MarkUserNotifiedHandler : IHandleCommand<MarkUserNotified>
{
	private readonly IUsersEngagementRepository _usersEngagement;

	public MarkUserNotifiedHandler(IUsersEngagementRepository usersEngagement)
	{
		_usersEngagement = usersEngagement;
	}

	public void Handle(MarkUserNotified command)
	{
		var userEngagement = _usersEngagement.GetByUserId(command.UserId);
		// The null-conditional call plus `== true` means that both a missing record and a false
		// result from MarkUserNotified skip Save, so nothing is written.
		if (userEngagement?.MarkUserNotified(command.NotificationDate) == true)
		{
			_usersEngagement.Save(userEngagement, command);
		}
	}
}
