namespace TaskManager.ReadModel.Issues.Views
{
    using System.Collections.Generic;
    using System;
    using TaskManager.Common.ReadModel;
    using Models.Activities;

    /// <summary>
    /// Holds the activity list of one issue for an owning user, with the time the stream was last
    /// seen.
    /// </summary>
    public class IssueActivityStreamView : IUserScopedView, IEventsBasedView
    {
        public IssueActivityStreamView()
        {
            // Items starts as an empty list so a new view can be appended to without a null check;
            // the public setter can still replace it.
            Items = new List<IssueActivity>();
        }

        /// <summary>
        /// ViewId is stored on its own and is not derived from IssueId, so the two must be set
        /// separately.
        /// </summary>
        public string ViewId { get; set; }
        public string IssueId { get; set; }
        public List<IssueActivity> Items { get; set; }
        public long Version { get; set; }

        public string RelatedIssueId => IssueId;
        /// <summary>
        /// Getter-only and never assigned, so these stay null.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }

        public string OwnerUserId { get; set; }

        public DateTime? LastSeenAt { get; set; }
    }
}
