/*
 * On connect, sends the caller the current state-change id for their user, giving the client a
 * starting point before any StateChanged push. The user id comes from the HTTP request behind the
 * connection. The id is read from the state-changes store resolved in a per-user scope.
 */
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Connections.Features;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;
using TaskManager.Identity;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Infrastructure.PushNotifications.StateChangedNotifications
{
	[Authorize(AuthenticationSchemes = "SignalR.Authentication")]
	public class StateChangedNotificationsHub : Hub<IStateChangedNotifications>
	{
		private readonly ILifetimeScope _lifetimeScope;
		private readonly IUserProfilesService _userProfilesService;

		public StateChangedNotificationsHub(
			ILifetimeScope lifetimeScope,
			IUserProfilesService userProfilesService)
		{
			_lifetimeScope = lifetimeScope;
			_userProfilesService = userProfilesService;
		}

		public override async Task OnConnectedAsync()
		{
			string userId = Context.Features.Get<IHttpContextFeature>().HttpContext!.Request.GetUserId();
			UserProfile userProfile = await _userProfilesService.GetByUserIdAsync(userId);
			// Users without a stored profile get no initial id.
			if (userProfile == null) return;

			// The scope is disposed asynchronously only after the initial id has been sent.
			await using (ILifetimeScope scope = _lifetimeScope.BeginUserLifetimeScope(userProfile))
			{
				IStateChangesDataStore store = scope.Resolve<IStateChangesDataStore>();
				string lastChangeId = await store.GetCurrentChangeId(userProfile.UserId);

				await Clients.Caller.InitialChangeId(lastChangeId);
			}
		}
	}
}
