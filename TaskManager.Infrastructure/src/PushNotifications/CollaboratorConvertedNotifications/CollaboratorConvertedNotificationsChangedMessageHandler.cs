/*
 * Handles a change message for one user by reading that user's current converted-collaborator
 * notification and pushing it to all of their SignalR connections. Process receives the profile
 * from the base class and opens a per-user scope through GetUserScope. It then queries, maps the
 * data to the client model, and sends the result.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Messaging;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications.Models;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications
{
	public class CollaboratorConvertedNotificationsChangedMessageHandler : UserScopedMessageHandler<CollaboratorConvertedNotificationsChangedMessage>
	{
		private readonly IHubContext<CollaboratorConvertedNotificationsHub, ICollaboratorConvertedNotifications> _notificationsHub;

		public CollaboratorConvertedNotificationsChangedMessageHandler(
			ILifetimeScope rootScope,
			IUserProfilesService profiles,
			ILoggerFactory loggerFactory,
			IHubContext<CollaboratorConvertedNotificationsHub, ICollaboratorConvertedNotifications> notificationsHub) : base(rootScope, profiles, loggerFactory)
		{
			_notificationsHub = notificationsHub;
		}

		protected override void Process(UserProfile userProfile, CollaboratorConvertedNotificationsChangedMessage notificationsMessage)
		{
			// The scope is disposed after the send, so the read model resolved from it is used
			// only inside this block.
			using (ILifetimeScope userScope = GetUserScope(userProfile))
			{
				IReadModel readModel = userScope.Resolve<IReadModel>();

				// This blocks on Result; a null result means no notification is current for this
				// user.
				ConvertedCollaboratorNotificationData? convertedCollaboratorNotifications = readModel.Query(new CurrentConvertedCollaboratorNotificationsQuery()).Result;

				ConvertedCollaboratorNotification? convertedCollaboratorNotification = convertedCollaboratorNotifications == null 
					? null 
					: new ConvertedCollaboratorNotification(convertedCollaboratorNotifications.OwnerUserId, convertedCollaboratorNotifications.CollaboratorId, convertedCollaboratorNotifications.DisplayName);

				// A null notification is sent as is, so clients receive an empty value when
				// nothing is pending.
				_notificationsHub.Clients.User(userProfile.UserId.Value.ToString()).CollaboratorConverted(convertedCollaboratorNotification);
			}
		}
	}
}
