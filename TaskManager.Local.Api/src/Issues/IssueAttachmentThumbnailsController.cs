/*
 * Returns a PNG thumbnail for an issue attachment at a requested size. Thumbnails are kept in the
 * user's local attachments store, and one is downloaded through the attachments service, for the
 * issue's creator, only when it isn't stored yet.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Client.Api;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Local.Api.Issues
{
    [ApiVersionNeutral]
    [Route("issues/{issueId}/attachments/{attachmentId}/thumbnail")]
    public class IssueAttachmentThumbnailsController : UserSpecificController
    {
        private readonly IAttachmentsService _attachmentsService;
        private readonly IReadModel _readModel;
        private readonly UserProfile _userProfile;

        public IssueAttachmentThumbnailsController(IAttachmentsService attachmentsService, IReadModel readModel, UserProfile userProfile)
        {
            _attachmentsService = attachmentsService;
            _readModel = readModel;
            _userProfile = userProfile;
        }

        [HttpGet]
        public async Task<ActionResult> GetAttachmentThumbnail(CancellationToken cancellationToken,
            Id<Domain.Users.User> issueId, long attachmentId, [FromQuery] string size = "120x90")
        {
            // Size becomes part of a file name, so an empty value or one with characters that are
            // invalid in file names (such as '/') gets 400. The default 120x90 passes.
            if (string.IsNullOrEmpty(size) || size.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return BadRequest();

            var attachments = _userProfile.GetAttachmentsStore();
            // For example, attachment 42 at 120x90 is cached as 42_120x90, so each size is stored
            // separately.
            var thumbnailName = attachmentId + "_" + size;
            if (!attachments.Thumbnails.Exists(thumbnailName))
            {
                var path = attachments.Thumbnails.GetFullPath(thumbnailName);
                var issueCreatorId = new Id<Domain.Users.User>(await _readModel.Query(new IssueCreatorIdQuery(issueId)));
                await _attachmentsService.DownloadThumbnailAsync(attachmentId, issueCreatorId, issueId, size, path, cancellationToken);
            }

            var thumbnailStream = attachments.Thumbnails.OpenRead(thumbnailName);

            // OpenRead can return null, which is answered with 404.
            if (thumbnailStream == null)
                return NotFound();

            return File(thumbnailStream, "image/png");
        }
    }
}
