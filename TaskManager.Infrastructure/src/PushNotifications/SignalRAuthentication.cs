/*
 * Holds the authentication scheme name that SignalR hubs require through their Authorize
 * attribute.
 */
namespace TaskManager.Infrastructure.PushNotifications
{
    public class SignalRAuthentication
    {
        public const string Scheme = "SignalR.Authentication";
    }
}
