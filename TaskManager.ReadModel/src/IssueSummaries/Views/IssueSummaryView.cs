/*
 * Read-model record for one issue summary, scoped to the user who owns it, keyed by SummaryId and
 * linked to its issue through IssueId.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.IssueSummaries.Views
{
    public class IssueSummaryView : IUserScopedView
    {
        public string SummaryId { get; set; }
        public string OwnerUserId { get; set; }
        public IssueSummaryStatus Status { get; set; }
        public string Text { get; set; }
        public string IssueId { get; set; }

        public string ViewId => SummaryId;
        public long Version { get; set; }

        public string RelatedIssueId => IssueId;
        /// <summary>
        /// These properties have only a getter and no constructor sets them, so they always read as
        /// null.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
