/*
 * Describes one changed view: its type and id, the kind of change, and optional related issue,
 * user, project, workgroup, list and inbox item identifiers, all held as strings.
 */
namespace TaskManager.Infrastructure.Synchronization.StateChanges.Model
{
    public class ChangedView
    {
        public string ViewType { get; set; }
         
        public ChangeType ChangeType { get; set; }
         
        public string ViewId { get; set; }
         
        public string RelatedIssueId { get; set; }
         
        public string RelatedUserId { get; set; }
         
        public string RelatedProjectId { get; set; }
         
        public string RelatedWorkgroupId { get; set; }
         
        public string RelatedListName { get; set; }
         
        public string RelatedInboxItemId { get; set; }
    }
}
