/*
 * Empty SignalR hub typed by IExternalAuthNotifications; it allows anonymous connections and
 * defines no callable methods.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications
{
	[AllowAnonymous]
	public class ExternalAuthNotificationsHub : Hub<IExternalAuthNotifications>
	{
	}
}
