/*
 * Per-user read-model row holding the current issue management mode and whether a change to a
 * pending mode is under way; the owner's user id also serves as the view id.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.IssuesManagementModes.Views
{
    public class IssuesManagementModeView : IUserScopedView
    {
        public string ViewId => OwnerUserId;
        public long Version { get; set; }
        public string OwnerUserId { get; set; }
        public string CurrentManagementMode { get; set; }
        public bool IsManagementModeChangePending { get; set; }
        public string PendingManagementMode { get; set; }

        /// <summary>
        /// These properties have only a getter and no constructor sets them, so these links always
        /// read as null.
        /// </summary>
        public string RelatedIssueId { get; }
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
