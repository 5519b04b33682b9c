/*
 * User-scoped message carrying an issue id and its editors' device ids. The collection reference
 * is stored exactly as passed, without a copy.
 */
namespace TaskManager.Common.Messaging
{
    public class IssuesChangedMessage : UserScopedMessage
    {
        public string IssueId { get; protected set; }
        public IReadOnlyCollection<DeviceId> EditorsDeviceIds { get; protected set; }

        public IssuesChangedMessage(string issueId, string userId, IReadOnlyCollection<DeviceId> editorsDeviceIds) : base(userId)
        {
            IssueId = issueId;
            EditorsDeviceIds = editorsDeviceIds;
        }
    }
}
