/*
 * When a user connects to the balloon hub, it finds their profile and has a presenter push the
 * balloon that is current or next in their queue. Connection tracking in the base class runs
 * first.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using TaskManager.Infrastructure.Net.SignalR;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Identity;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications
{
	[Authorize(AuthenticationSchemes = "SignalR.Authentication")]
	public class BalloonNotificationsHub : ConnectionsTrackingHub<IBalloonNotifications>
	{
		private readonly IUserProfilesService _usersProfiles;
		private readonly ICreateBalloonNotificationPresenter _balloonNotificationPresenterFactory;

		public BalloonNotificationsHub(
			IUserProfilesService usersProfiles,
			ICreateBalloonNotificationPresenter balloonNotificationPresenterFactory,
			ITrackSignalRConnections signalRConnectionsTracker,
			IUserSignalrConnections connections) : base(signalRConnectionsTracker, connections)
		{
			_usersProfiles = usersProfiles;
			_balloonNotificationPresenterFactory = balloonNotificationPresenterFactory;
		}

		public override async Task OnConnectedAsync()
		{
			await base.OnConnectedAsync();

			// A connection without an identity, with an unspecified user id, or whose user has no
			// stored profile gets no push.
			if (Context?.User?.Identity == null) return;

			Id<User> userId = Context.User.Identity.GetUserId();
			if (Id.IsUnspecified(userId)) return;

			UserProfile? userProfile = _usersProfiles.GetByUserId(userId);
			if (userProfile == null) return;

			// The presenter comes from the factory for this profile. Its Refresh sends through
			// Clients.User, so every connection of the user receives the result, not just this
			// caller.
			IBalloonNotificationPresenter presenter = _balloonNotificationPresenterFactory.Create(userProfile);
			presenter.Refresh(CancellationToken.None);
		}
	}
}
