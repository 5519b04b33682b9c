/*
 * Serves an issue's attachments over HTTP. It can create an upload intent, stream a stored file,
 * save it to a destination path, return an open path with a media type, give a storage URL, or
 * remove the attachment. Every read, save and URL action first loads the attachment's details from
 * the read model by issue id and attachment id, and answers 404 when that returns null. Save,
 * open-path and download-url then query the issue creator's id and pass it to the attachments
 * proxy. Delete instead passes the calling user's id to the remover.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Attachments;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Common.Attachments;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Identity;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Models;

namespace TaskManager.Client.Api.Issues
{
    [Route("issues/{issueId}/attachments")]
    public class IssueAttachmentsController : UserSpecificController
    {
        /// <summary>
        /// Shared by all requests. GetOpenPath uses it to map an attachment name's extension to a
        /// MIME type.
        /// </summary>
        private static readonly FileExtensionContentTypeProvider ContentTypeProvider = new FileExtensionContentTypeProvider();

        private readonly IReadModel _readModel;
        private readonly UserProfile _userProfile;
        private readonly IAttachmentsProxy _attachmentsProxy;
        private readonly IRemoveIssuesAttachment _issueAttachmentsRemover;
        private readonly IBuildAttachmentUrl _attachmentUrlBuilder;

        public IssueAttachmentsController(IReadModel readModel,
                                          UserProfile userProfile,
                                          IAttachmentsProxy attachmentsProxy,
                                          IRemoveIssuesAttachment issueAttachmentsRemover,
                                          IBuildAttachmentUrl attachmentUrlBuilder)
        {
            _readModel = readModel;
            _userProfile = userProfile;
            _attachmentsProxy = attachmentsProxy;
            _issueAttachmentsRemover = issueAttachmentsRemover;
            _attachmentUrlBuilder = attachmentUrlBuilder;
        }

        [HttpPost("uploads")]
        public ActionResult CreateAttachmentIntent(Id<Issue> issueId, CreateAttachmentIntent model)
        {
            // The issue id and the client's file name go straight to the URL builder, with no
            // read-model lookup. Whatever the builder returns becomes the 200 body.
            return Ok(_attachmentUrlBuilder.BuildUploadIntentForIssue(issueId, model.FileName));
        }

        [HttpGet("{attachmentId}")]
        public async Task<ActionResult> GetAttachment(long attachmentId, Id<Issue> issueId)
        {
            var attachment = await GetAttachmentDetails(issueId, attachmentId);
            if (attachment == null)
            {
                return NotFound();
            }

            // The store comes from the current user's profile and is keyed by the attachment id as
            // text, so attachment 42 is read under "42".
            var attachmentsStore = _userProfile.GetAttachmentsStore();
            var stream = attachmentsStore.OpenRead(attachmentId.ToString());
            // A read-model record does not mean the store has the file, so a null stream also
            // gives 404.
            if (stream == null)
            {
                return NotFound();
            }

            // Always sent as a generic binary type, whatever the attachment's name or extension.
            return File(stream, "application/octet-stream");

        }

        [HttpPost("{attachmentId}/saveAs")]
        public async Task<ActionResult> SaveAttachmentAs(long attachmentId, Id<Issue> issueId, [FromBody] SaveAttachmentAsModel model, CancellationToken cancellationToken)
        {
            var attachment = await GetAttachmentDetails(issueId, attachmentId);
            if (attachment == null)
            {
                return NotFound();
            }

            // The proxy gets the issue creator's id, not the caller's. The query result is cast to
            // a user id.
            var userId = (Id<TaskManager.Domain.Users.User>)await _readModel.Query(new IssueCreatorIdQuery(issueId));

            // The file name comes from the read model and the destination from the request body.
            // The request's cancellation token is passed on.
            await _attachmentsProxy.SaveAttachmentFile(userId, issueId, attachmentId, attachment.Name, model.DestinationPath, cancellationToken);
            return NoContent();
        }

        [HttpGet("{attachmentId}/getOpenPath")]
        public async Task<ActionResult> GetOpenPath(CancellationToken cancellationToken, long attachmentId, Id<Issue> issueId)
        {
            var attachment = await GetAttachmentDetails(issueId, attachmentId);
            if (attachment == null)
            {
                return NotFound();
            }

            var userId = (Id<TaskManager.Domain.Users.User>)await _readModel.Query(new IssueCreatorIdQuery(issueId));

            var path = await _attachmentsProxy.GetAttachmentFileOpenPath(userId, issueId, attachmentId, attachment.Name, cancellationToken);

            // The media type is resolved in order: by extension, then image/jpeg if the read model
            // reports a thumbnail, then application/octet-stream. For example, "report.pdf"
            // resolves by extension, while "scan" with no extension but a thumbnail becomes
            // image/jpeg.
            if (!ContentTypeProvider.TryGetContentType(attachment.Name, out var mediaType))
            {
                if (attachment.ThumbnailAvailable)
                {
                    mediaType = "image/jpeg";
                }
                else
                {
                    mediaType = "application/octet-stream";
                }
            }

            return Ok(new
                      {
                          Name = attachment.Name,
                          Path = path,
                          MediaType = mediaType
                      });
        }

        [HttpGet("{attachmentId}/downloadUrl")]
        public async Task<ActionResult> GetDownloadUrl(long attachmentId, Id<Issue> issueId)
        {
            var attachment = await GetAttachmentDetails(issueId, attachmentId);
            if (attachment == null)
            {
                return NotFound();
            }

            var userId = (Id<TaskManager.Domain.Users.User>)await _readModel.Query(new IssueCreatorIdQuery(issueId));

            // No cancellation token is passed here, unlike the save and open-path calls.
            var url = await _attachmentsProxy.GetStorageUrl(userId, issueId, attachmentId, attachment.Name);

            return Ok(new { Url = url });
        }

        [HttpDelete("{attachmentId}")]
        public async Task Delete(Id<Issue> issueId, long attachmentId)
        {
            // There is no read-model lookup first, and the caller's id from the request is used
            // rather than the issue creator's. With no return value, the response is an empty
            // success once Remove completes.
            await _issueAttachmentsRemover.Remove(Request.GetUserId(), issueId, attachmentId);
        }

        /// <summary>
        /// The shared lookup behind the 404 checks. It also supplies the name and thumbnail flag
        /// that the other actions use.
        /// </summary>
        private Task<TaskManager.ReadModel.Issues.Models.Attachment> GetAttachmentDetails(Id<Issue> issueId, long attachmentId)
        {
            return _readModel.Query(new IssueAttachmentDetailsQuery(issueId, attachmentId));
        }
    }
}
