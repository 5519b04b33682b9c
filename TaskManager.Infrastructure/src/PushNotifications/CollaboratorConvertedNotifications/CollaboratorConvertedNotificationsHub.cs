/*
 * Sends a newly connected user the converted-collaborator notification that is current for them.
 * The client therefore gets the state on connect instead of waiting for the next change message.
 * The query and mapping match the message handler, but the result goes only to the calling
 * connection. Connection tracking in the base class runs first.
 */
using System.Threading.Tasks;
using Autofac;
using Autofac.Core.Lifetime;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Identity;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Net.SignalR;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications.Models;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications
{
	[Authorize(AuthenticationSchemes = "SignalR.Authentication")]
	public class CollaboratorConvertedNotificationsHub : ConnectionsTrackingHub<ICollaboratorConvertedNotifications>
	{
		private readonly ILifetimeScope _rootScope;
		private readonly IUserProfilesService _usersProfiles;

		public CollaboratorConvertedNotificationsHub(
			ILifetimeScope rootScope,
			IUserProfilesService usersProfiles,
			ITrackSignalRConnections signalRConnectionsTracker,
			IUserSignalrConnections connections) : base(signalRConnectionsTracker, connections)
		{
			_rootScope = rootScope;
			_usersProfiles = usersProfiles;
		}

		public override async Task OnConnectedAsync()
		{
			await base.OnConnectedAsync();

			// No identity, an unspecified user id, or no stored profile means nothing is sent.
			if (Context?.User?.Identity == null) return;

			Id<User> userId = Context.User.Identity.GetUserId();
			if (Id.IsUnspecified(userId)) return;

			UserProfile? userProfile = _usersProfiles.GetByUserId(userId);
			if (userProfile == null) return;

			// The read model is resolved from a background-service scope opened on top of the
			// user's scope, and the using disposes that scope after the send.
			using (ILifetimeScope userScope = _rootScope.BeginUserLifetimeScope(userProfile).BeginBackgroundServiceScope())
			{
				IReadModel readModel = userScope.Resolve<IReadModel>();
				ConvertedCollaboratorNotificationData? convertedCollaboratorNotifications = readModel.Query(new CurrentConvertedCollaboratorNotificationsQuery()).Result;

				ConvertedCollaboratorNotification? convertedCollaboratorNotification = convertedCollaboratorNotifications == null 
					? null 
					: new ConvertedCollaboratorNotification(convertedCollaboratorNotifications.OwnerUserId, convertedCollaboratorNotifications.CollaboratorId, convertedCollaboratorNotifications.DisplayName);

				// Only the caller receives this, unlike the message handler, which sends to all of
				// the user's connections; a null result is sent as null.
				Clients.Caller.CollaboratorConverted(convertedCollaboratorNotification);
			}
		}
	}
}
