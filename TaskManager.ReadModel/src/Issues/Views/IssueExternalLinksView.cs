namespace TaskManager.ReadModel.Issues.Views
{
    using System;
    using TaskManager.Common.ReadModel;

    /// <summary>
    /// Records an external link attached to an issue: its type, address, external id, creator and
    /// creation time, scoped to an owning user.
    /// </summary>
    public class IssueExternalLinksView : IUserScopedView, IEventsBasedView
    {
        public long Id { get; set; }
        public string IssueId { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string ExternalId { get; set; }
        public string CreatedByUserId { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        public string OwnerUserId { get; set; }

        /// <summary>
        /// The numeric Id becomes the identity text, e.g. 7 becomes "7".
        /// </summary>
        public string ViewId => Id.ToString();

        public long Version { get; set; }

        /// <summary>
        /// All six related ids are getter-only and never assigned, so they are null, even though
        /// IssueId is stored.
        /// </summary>
        public string RelatedIssueId { get; }
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
