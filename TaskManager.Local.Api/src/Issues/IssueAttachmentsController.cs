/*
 * Exposes two attachment endpoints under an issue. One registers an attachment already present in
 * files storage. The other starts an upload by giving the upload initializer a local file path,
 * together with the requesting user as uploader and the issue creator looked up from the read
 * model. The upload endpoint accepts request bodies and multipart bodies up to 2,147,483,648 bytes
 * (2 GiB). It answers 202 Accepted with a Location path and an Attachment model built from the
 * returned upload queue item.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Identity;
using TaskManager.Local.Api.Attachments;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Models;

namespace TaskManager.Local.Api.Issues
{
    [Route("issues/{issueId}/attachments")]
    public class IssueAttachmentsController : UserSpecificController
    {
        private readonly IGenerateIdentifier _idGenerator;
        private readonly IReadModel _readModel;
        private readonly IInitializeAttachmentUpload _attachmentUploadInitializer;
        private readonly ICreateAttachmentThumbnailUrl _attachmentThumbnailsUrlGenerator;
        private readonly IAddUploadedAttachment _addAttachment;

        public IssueAttachmentsController(IGenerateIdentifier idGenerator,
            IReadModel readModel,
            IInitializeAttachmentUpload attachmentUploadInitializer,
            ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator,
            IAddUploadedAttachment addAttachment)
        {
            _idGenerator = idGenerator;
            _readModel = readModel;
            _attachmentUploadInitializer = attachmentUploadInitializer;
            _attachmentThumbnailsUrlGenerator = attachmentThumbnailsUrlGenerator;
            _addAttachment = addAttachment;
        }

        /// <summary>
        /// Add attachment that is already uploaded to the files storage
        /// </summary>
        /// <param name="attachmentId">ID of the file in TaskManager.Files</param>
        /// <param name="model">Metadata for the attachment to be uploaded</param>
        [HttpPut("{attachmentId}")]
        public async Task<ActionResult> AddAttachment(long attachmentId, AttachmentModel model)
        {
            // Forwards the attachment id to IAddUploadedAttachment and replies 202 Accepted with
            // no body once that call completes.
            await _addAttachment.AddAttachmentToIssue(attachmentId);
            return Accepted();
        }

        /// <summary>
        /// Streams selected attachment and initializes its upload to the files storage.
        /// </summary>
        /// <param name="issueId">ID of the issue</param>
        /// <param name="model">Metadata for the attachment to be uploaded</param>
        [HttpPost("{attachmentId}/content")]
        [RequestSizeLimit(2147483648)]
        [RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
        public async Task<ActionResult> InitializeUpload(Id<Domain.Issues.Issue> issueId, long attachmentId, UploadAttachmentModel model)
        {
            // The uploader is the user making the request, while the issue creator comes from the
            // read model on the next line; the initializer receives both.
            var uploaderId = new Id<User>(Request.GetUserId());
            var issueCreatorId = new Id<User>(await _readModel.Query(new IssueCreatorIdQuery(issueId)));
            // Only the last path segment becomes the attachment name, so /tmp/docs/report.pdf
            // gives report.pdf. The full source path is still passed on so the file itself can be
            // read.
            var fileName = Path.GetFileName(model.SourcePath);
            var uploadQueueItem = await _attachmentUploadInitializer.Initialize(issueCreatorId, issueId,
                attachmentId, uploaderId, fileName, model.SourcePath);

            // Resolves to the private helper below rather than ControllerBase.Accepted, because
            // the arguments are a long and a queue item.
            return Accepted(attachmentId, uploadQueueItem);
        }

        /// <summary>
        /// Maps the upload queue item onto the client Attachment model and pairs it with a relative
        /// Location path built from the item's issue id and the requested attachment id.
        /// </summary>
        private ActionResult Accepted(long attachmentId, Domain.AttachmentsUploadQueue.AttachmentsUploadQueueItem uploadQueueItem)
        {
            var url = $"issues/{uploadQueueItem.IssueId}/attachments/{attachmentId}";
            // IsLoading is the inverse of Uploaded. Thumbnail gets a generated URL only when the
            // item reports a thumbnail; otherwise it stays null.
            var attachment = new Attachment
            {
                Id = attachmentId.ToString(),
                Name = uploadQueueItem.Name,
                CollaboratorUserId = uploadQueueItem.UploaderId,
                ThumbnailAvailable = uploadQueueItem.IsThumbnailAvailable,
                IsLoading = !uploadQueueItem.Uploaded,
                IssueId = uploadQueueItem.IssueId,
                IssueOwnerId = uploadQueueItem.IssueCreatorId,
                Extension = uploadQueueItem.Extension,
                Size = uploadQueueItem.Size,
                Thumbnail = uploadQueueItem.IsThumbnailAvailable ? new Attachment.ThumbnailData()
                {
                    Url = _attachmentThumbnailsUrlGenerator.CreateThumbnailUrl(uploadQueueItem.AttachmentId.ToString(),
                        uploadQueueItem.IssueCreatorId, uploadQueueItem.IssueId)
                } : null
            };
            // Called with a string and an object, this is ControllerBase.Accepted, which returns
            // 202 with the Location header and the attachment as the body.
            return Accepted(url, attachment);
        }
    }
}
