namespace TaskManager.ReadModel.Issues.Views
{
    using TaskManager.Common.ReadModel;
    using Models.Activities;

    /// <summary>
    /// Records which list an issue is attached to, when it was attached and whether the row is
    /// initialized, for one owning user.
    /// </summary>
    public class IssueListsAssignationsView : IUserScopedView, IEventsBasedView
    {
        public string IssueId { get; set; }
        public bool IsInitialized { get; set; }
        public string ListName { get; set; }
        public DateTime? ListAttachedAt { get; set; }

        /// <summary>
        /// The identity is the issue id alone, so a second list for the same issue would yield the
        /// same ViewId.
        /// </summary>
        public string ViewId => IssueId;
        public long Version { get; set; }

        public string OwnerUserId { get; set; }

        public string RelatedIssueId => IssueId;
        /// <summary>
        /// Getter-only and never assigned, so these stay null; issue and list are the only related
        /// values.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName => ListName;
        public string RelatedInboxItemId { get; }
    }
}
