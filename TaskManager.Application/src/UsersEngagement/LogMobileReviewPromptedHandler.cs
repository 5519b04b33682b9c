/*
 * Handles a LogReviewPrompted command. It loads the user's engagement record, records the prompt
 * date, device id and app platform on it through MarkReviewPrompted, and saves the record together
 * with the command.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

public class LogMobileReviewPromptedHandler : IHandleCommand<LogReviewPrompted>
{
	private readonly IUsersEngagementRepository _usersEngagement;

	public LogMobileReviewPromptedHandler(IUsersEngagementRepository usersEngagement)
	{
		_usersEngagement = usersEngagement;
	}

	public void Handle(LogReviewPrompted command)
	{
		var userEngagement = _usersEngagement.GetByUserId(command.UserId);
		userEngagement.MarkReviewPrompted(command.PromptDate, command.DeviceUuid, command.AppPlatform);
		_usersEngagement.Save(userEngagement, command);
	}
}
