/*
 * Data sent to a user's clients for one balloon: its ids, balloon type and payload.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications
{
	public class BalloonNotification
	{
		public string Id { get; set; }

		public string DataId { get; set; }

		public BalloonType Type { get; set; }

		public object Data { get; set; }
	}
}
