/*
 * Immutable payload sent to clients about a converted collaborator, built from the read model's
 * notification data by the hub and the message handler.
 */
namespace TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications.Models
{
	public class ConvertedCollaboratorNotification
	{
		public string OwnerUserId { get; }
		public string CollaboratorId { get; }
		public string DisplayName { get; }

		public ConvertedCollaboratorNotification(string ownerUserId, string collaboratorId, string displayName)
		{
			OwnerUserId = ownerUserId;
			CollaboratorId = collaboratorId;
			DisplayName = displayName;
		}
	}
}
