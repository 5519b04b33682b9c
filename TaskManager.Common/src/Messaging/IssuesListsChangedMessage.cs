/*
 * User-scoped message carrying affected list names and the editors' device ids.
 */
namespace TaskManager.Common.Messaging
{
	public class IssuesListsChangedMessage : UserScopedMessage
	{
		public IReadOnlyCollection<DeviceId> EditorsDeviceIds { get; private set; }
		public IEnumerable<string> AffectedLists { get; private set; }

		public IssuesListsChangedMessage(string userId, IEnumerable<string> listNames, IReadOnlyCollection<DeviceId> editorsDeviceIds) : base(userId)
		{
			EditorsDeviceIds = editorsDeviceIds;

			// The list names are copied into a new list. A null argument leaves AffectedLists
			// null.
			AffectedLists = listNames?.ToList();
		}
	}
}
