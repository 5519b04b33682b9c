/*
 * Serves issue recording files from the user's local recordings store, downloading a missing one
 * through the attachments service first. The comment and description routes check in the read
 * model that a recording exists, then download on behalf of the issue creator. The temporary
 * description route skips that check and downloads with a caller-supplied time token under the
 * current user's id. All three share Recording, which also maps download HTTP failures to
 * responses.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Client.Api;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Common.TimeTokens;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Queries;

namespace TaskManager.Local.Api.Issues
{
    [ApiVersionNeutral]
    [Route("issues/{issueId}")]
    public class IssueRecordingsController : UserSpecificController
    {
        private readonly IAttachmentsService _attachmentsService;
        private readonly IReadModel _readModel;
        private readonly UserProfile _userProfile;

        public IssueRecordingsController(IAttachmentsService attachmentsService, IReadModel readModel, UserProfile userProfile)
        {
            _attachmentsService = attachmentsService;
            _readModel = readModel;
            _userProfile = userProfile;
        }

        [HttpGet("comments/{commentId}/recordings/{attachmentId}")]
        public async Task<ActionResult> GetCommendRecording(CancellationToken cancellationToken,
            Id<Domain.Issues.Issue> issueId, string commentId, long attachmentId)
        {
            // A null result means the comment has no recording with this attachment id, so the
            // request gets 404 before any download.
            var commentRecordingDetails = await _readModel.Query(
                new CommentRecordingDetailsQuery(issueId, commentId, attachmentId.ToString()));

            if (commentRecordingDetails is null)
                return NotFound();

            return await Recording(issueId, attachmentId, cancellationToken);
        }

        [HttpGet("description/recordings/{attachmentId}")]
        public async Task<ActionResult> GetDescriptionRecording(CancellationToken cancellationToken,
            Id<Domain.Issues.Issue> issueId, long attachmentId)
        {
            // The query takes only the issue id, so it answers whether the description has a
            // recording at all.
            var descriptionRecordingExists = await _readModel.Query(new CheckRecordingDescriptionExistsQuery(issueId));

            if (!descriptionRecordingExists)
                return NotFound();

            return await Recording(issueId, attachmentId, cancellationToken);
        }

        [HttpGet("description/recordings/temp/{attachmentId}")]
        public async Task<ActionResult> GetDescriptionRecording(CancellationToken cancellationToken,
            Id<Domain.Issues.Issue> issueId, long attachmentId, [FromQuery(Name = "tm")]long validToTicks, [FromQuery(Name = "tk")] string token)
        {
            // tm is read as DateTime ticks (100-nanosecond units since DateTime.MinValue) with an
            // unspecified Kind, so 0 gives DateTime.MinValue. The result becomes the token's
            // valid-to time.
            var validTo = new DateTime(validToTicks);
            return await Recording(issueId, attachmentId, cancellationToken, new TimeToken(token, validTo));
        }

        /// <summary>
        /// The store acts as a local cache: a recording is downloaded only when it is missing, then
        /// opened from disk.
        /// </summary>
        private async Task<ActionResult> Recording(Id<Domain.Issues.Issue> issueId, long attachmentId, CancellationToken cancellationToken, TimeToken token = null)
        {
            var recordingsStore = _userProfile.GetAttachmentsStore().Recordings;

            try
            {
                if (!recordingsStore.Exists(attachmentId))
                {
                    var path = recordingsStore.GetFullPath(attachmentId);

                    // With a time token, the download is made for the current user (base.UserId)
                    // and the creator lookup is skipped. Without one, the issue creator is looked
                    // up and used.
                    if (token != null)
                        await _attachmentsService.DownloadRecordingAsync(attachmentId, base.UserId, issueId, token, path, cancellationToken);
                    else
                    {
                        var issueCreatorId = new Id<Domain.Users.User>(await _readModel.Query(new IssueCreatorIdQuery(issueId)));
                        await _attachmentsService.DownloadRecordingAsync(attachmentId, issueCreatorId, issueId, path, cancellationToken);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // Only HTTP errors from the existence check and download are mapped: 401 to
                // Unauthorized, 403 to Forbid, and any other status, including none, to 404. Other
                // exception types propagate.
                if (ex.StatusCode is HttpStatusCode.Unauthorized) return Unauthorized();
                if (ex.StatusCode is HttpStatusCode.Forbidden) return Forbid();
                return NotFound();
            }

            var stream = recordingsStore.OpenRead(attachmentId);

            // A null stream gives 404; otherwise the file is streamed as application/octet-stream.
            return stream != null ? File(stream, "application/octet-stream") : NotFound();
        }
    }
}
