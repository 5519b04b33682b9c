/*
 * Declares a source of mobilization messages, picking one for a given user from their display name
 * and the notification channel the message will go through.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.UsersEngagement;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Application.UsersEngagement
{
	public interface IUserMobilizationMessagePool
	{
		UserMobilizationMessage GetMobilizationMessage(Id<User> userId, ICollaboratorDisplayName displayName, UserEngagementNotificationChannel channel);
	}
}
