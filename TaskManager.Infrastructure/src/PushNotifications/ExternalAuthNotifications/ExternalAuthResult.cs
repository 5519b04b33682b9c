/*
 * Result of an external sign-in: the provider (Google or Apple) and whether a new account was
 * created.
 */
namespace TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications
{
	public class ExternalAuthResult
	{
		public enum ExternalLoginProvider
		{
			Google,
			Apple
		}

		public ExternalLoginProvider Provider { get; set; }
		public bool NewAccountCreated { get; set; }
	}
}
