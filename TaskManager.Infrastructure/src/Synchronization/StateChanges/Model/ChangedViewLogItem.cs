/*
 * Holds one logged view change as a row: RowId, ChangeId, view type and id, change kind, whether
 * an external change occurred, and the same related identifiers as ChangedView.
 */
namespace TaskManager.Infrastructure.Synchronization.StateChanges.Model
{
    public class ChangedViewLogItem
    {
        public long RowId { get; set; }
         
        public string ChangeId { get; set; }

        public string ViewType { get; set; }

        public string ViewId { get; set; }

        public ChangeType ChangeType { get; set; }

        public bool HasExternalChange { get; set; }

        public string RelatedIssueId { get; set; }

        public string RelatedUserId { get; set; }

        public string RelatedProjectId { get; set; }

        public string RelatedWorkgroupId { get; set; }

        public string RelatedListName { get; set; }

        public string RelatedInboxItemId { get; set; }
    }
}
