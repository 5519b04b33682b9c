/*
 * Holds one queued attachment upload. It records which issue and attachment the upload belongs to,
 * who created the issue and who uploads, and the file's name, extension and optional size. It also
 * carries flags for thumbnail availability, for adding the attachment to the issue after upload,
 * and for upload completion. The public constructors fill every value except Uploaded, which they
 * leave false.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using Newtonsoft.Json;
using TaskManager.Common;

namespace TaskManager.Domain.AttachmentsUploadQueue
{
    public class AttachmentsUploadQueueItem
    {
        public Id<Issue> IssueId { get; protected set; }

        public Id<User> IssueCreatorId { get; protected set; }

        public long AttachmentId { get; protected set; }

        public Id<User> UploaderId { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Size and Extension have public setters, so code outside the class hierarchy can change
        /// them after construction; the other values are set only through constructors or derived
        /// types.
        /// </summary>
        public long? Size { get; set; }

        public string Extension { get; set; }

        public bool IsThumbnailAvailable { get; protected set; }

        public bool AddToIssueAfterUpload { get; protected set; }

        public bool Uploaded { get; protected set; }

        protected AttachmentsUploadQueueItem(){}

        /// <summary>
        /// An item whose attachment is not added to the issue after the upload.
        /// </summary>
        public AttachmentsUploadQueueItem(Id<Issue> issueId, Id<User> issueCreatorId, long attachmentId, Id<User> uploaderId,
            string name, string extension, long? size, bool isThumbnailAvailable)
            : this(issueId, issueCreatorId, attachmentId, uploaderId, name, extension, size, isThumbnailAvailable, false)
        {
        }

        /// <summary>
        /// Stores each argument as given, with no null or range checks; the shorter constructor
        /// calls this one with addToIssueAfterUpload set to false.
        /// </summary>
        public AttachmentsUploadQueueItem(
            Id<Issue> issueId,
            Id<User> issueCreatorId,
            long attachmentId,
            Id<User> uploaderId,
            string name,
            string extension,
            long? size,
            bool isThumbnailAvailable,
            bool addToIssueAfterUpload)
        {
            this.IssueId = issueId;
            this.IssueCreatorId = issueCreatorId;
            this.AttachmentId = attachmentId;
            this.UploaderId = uploaderId;
            this.Name = name;
            this.Extension = extension;
            this.IsThumbnailAvailable = isThumbnailAvailable;
            this.AddToIssueAfterUpload = addToIssueAfterUpload;
            this.Size = size;
        }
    }
}
