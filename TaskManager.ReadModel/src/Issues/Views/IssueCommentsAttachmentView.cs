/*
 * Read-model row that links a comment on an issue to an attachment, keyed by its own string Id,
 * with an owner user and a Version.
 */
namespace TaskManager.ReadModel.Issues.Views
{
    using TaskManager.Common.ReadModel;

    public class IssueCommentsAttachmentView : IUserScopedView, IEventsBasedView
    {
        public string Id { get; set; }
        public string OwnerUserId { get; set; }
        public string IssueId { get; set; }
        public string CommentId { get; set; }
        /// <summary>
        /// AttachmentId is a long, matching IssueAttachmentView.Id, and unlike this view's own
        /// string Id.
        /// </summary>
        public long AttachmentId { get; set; }

        /// <summary>
        /// The key is Id alone, so separate rows can link one attachment to several comments.
        /// </summary>
        public string ViewId => Id;

        public long Version { get; set; }

        public string RelatedIssueId => IssueId;
        /// <summary>
        /// These Related properties have no setter or initializer, so they are always null.
        /// </summary>
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
