/*
 * Links an issue to a context for one owning user; the identity combines both ids.
 */
namespace TaskManager.ReadModel.Issues.Views
{
    using System.Linq;
    using System;
    using TaskManager.Common.ReadModel;
    using Models;

    public class ContextIssuesView : IUserScopedView, IEventsBasedView
    {
        public string ContextId { get; set; }
        public string IssueId { get; set; }

        /// <summary>
        /// For ContextId "ctx1" and IssueId "i7" this gives "ctx1;i7"; string.Join treats a null
        /// part as empty, giving "ctx1;".
        /// </summary>
        public string ViewId => string.Join(";", ContextId, IssueId);

        public long Version { get; set; }
        public string OwnerUserId { get; set; }

        public string RelatedIssueId => IssueId;
        /// <summary>
        /// Getter-only and never assigned, so these stay null; only RelatedIssueId carries a value.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
