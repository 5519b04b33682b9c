/*
 * Exposes HTTP endpoints under an issue's comments route that turn form posts into commands for
 * adding, editing and deleting comments and for storing a comment's transcript. When a comment is
 * added with a non-empty recording, the action first reads the issue creator's id, then uploads
 * the bytes to storage and transcribes them at the same time. A storage or network failure, or a
 * timeout, ends the request with 503 before any command is sent. Otherwise the AddComment command
 * carries the attachment id and the optional transcript, and the response echoes the new id, the
 * recording URL and the transcript. The other actions each dispatch one command through the shared
 * dispatcher, with the caller's UserId as editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Issues;
using RecordingTranscription = TaskManager.Application.Issues.AddComment.RecordingTranscription;
using TaskManager.Client.Api.IssueComments.Models;
using TaskManager.Client.Api.Speech;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Client.Api.IssueComments;

[Route("issues/{issueId}/comments")]
public partial class IssueCommentsController : UserSpecificController
{
    /// <summary>
    /// The timer starts when CancelAfter runs in AddComment, and it is linked to the request token.
    /// Only the upload receives this token, so after 30 seconds or a client abort the upload is
    /// cancelled while transcription keeps running.
    /// </summary>
    static readonly TimeSpan RecordingUploadTimeout = TimeSpan.FromSeconds(30);

    readonly UserProfile _userProfile;
    readonly IDispatchCommand _commands;
    /// <summary>
    /// Comment ids and recording attachment ids come from separate generators. Only the attachment
    /// id is turned into a string for the storage key and the URL.
    /// </summary>
    readonly IGenerateCommentId _commentIds;
    readonly IGenerateIdentifier _attachmentsIdGenerator;
    readonly ITranscribeSpeechCommand _transcriptionService;
    readonly ITranscribeRecording _recordingTranscriptions;
    readonly IUploadFileToStorage _uploadFileToStorage;
    readonly ICreateIssueRecordingUrl _recordingUrlGenerator;
    readonly IReadModel _readModel;
    readonly ILogger _logger;

    public IssueCommentsController(
        IDispatchCommand commands,
        IGenerateCommentId commentIds,
        IReadModel readModel,
        IGenerateIdentifier attachmentsIdGenerator,
        IUploadFileToStorage uploadFileToStorage,
        UserProfile userProfile,
        ICreateIssueRecordingUrl recordingUrlGenerator,
        ITranscribeSpeechCommand transcriptionService,
        ITranscribeRecording recordingTranscriptions,
        ILoggerFactory loggerFactory)
    {
        // The category is fixed, so every entry written through Log.RecordingUploadFailed is filed
        // under it.
        _logger = loggerFactory.CreateLogger("Issues.Comments.Add");
        _transcriptionService = transcriptionService;
        _recordingTranscriptions = recordingTranscriptions;

        _commands = commands;
        _commentIds = commentIds;
        _readModel = readModel;
        _attachmentsIdGenerator = attachmentsIdGenerator;
        _uploadFileToStorage = uploadFileToStorage;
        _userProfile = userProfile;
        _recordingUrlGenerator = recordingUrlGenerator;
    }

    // The comment's recording (optional) is uploaded alongside the submission; the controller
    // builds the recording URL and returns it in the response together with the transcript.
    [HttpPost]
    public async Task<ActionResult> AddComment(
        [FromRoute] Id<Issue> issueId,
        [FromForm] CreateCommentModel model,
        CancellationToken cancellationToken)
    {
        // Invalid form binding returns 400 before any id is generated, so rejected requests use up
        // no comment ids.
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        // The id is drawn before the recording work so the recording URL can name the comment even
        // though the comment does not exist yet.
        var commentId = _commentIds.GenerateNext();
        string recordingUrl = null;
        long? recordingAttachmentId = null;
        RecordingTranscription transcription = null;

        // A null or zero-length recording skips this block. The attachment id, URL and
        // transcription then stay null and the response's recordingUrl is null.
        if (model.Recording is { Length: > 0 })
        {
            recordingAttachmentId = _attachmentsIdGenerator.Next();
            // The result is the issue creator's id, not the caller's. It is used both as the
            // storage owner for the upload and in the recording URL.
            var author = await _readModel
                .Query(new IssueCreatorIdQuery((string)issueId));
            await using var recordingStream = new MemoryStream(model.Recording);

            // A separate stream for the transcription, so streaming the recording to storage and
            // streaming it to the recogniser don't interleave reads on a shared stream.
            await using var transcriptionStream = new MemoryStream(model.Recording);

            // Upload and transcribe in parallel (transcribing doesn't depend on the remote
            // object existing) so the transcript is part of the same request.
            using var recordingUpload = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            recordingUpload.CancelAfter(RecordingUploadTimeout);
            // The upload is started but not awaited, so it runs alongside the transcription
            // started on the next statement.
            var upload = _uploadFileToStorage.UploadRecording(
                _userProfile, (Id<User>)author, recordingAttachmentId.Value.ToString(),
                issueId, recordingStream, cancellationToken: recordingUpload.Token);
            var transcribing =
                TranscribeRecording(model.RecordingLanguage, model.RecordingAudioEncoding, transcriptionStream);

            try
            {
                // WhenAll waits for both tasks and then rethrows the first fault. Neither task is
                // abandoned while the other is still in flight.
                await Task.WhenAll(upload, transcribing);
            }
            // An HttpClient timeout (unlike an explicit cancellation) surfaces as a
            // TaskCanceledException derived from OperationCanceledException.
            catch (Exception exception) when (exception is HttpRequestException or OperationCanceledException)
            {
                // Any other exception type, such as one thrown by the transcriber, is not caught
                // here and propagates out of the action.
                Log.RecordingUploadFailed(_logger, exception);
                return StatusCode(StatusCodes.Status503ServiceUnavailable);
            }

            // The task has already completed, so this await does not block. A failed transcription
            // maps to null, and the comment is then added without a transcript instead of failing
            // the request.
            transcription = MapTranscription(await transcribing);
            recordingUrl = _recordingUrlGenerator.CreateCommentRecordingUrl(
                recordingAttachmentId.ToString(), (string)commentId, author, (string)issueId);
        }

        // The command is sent only after the recording steps succeed, so a 503 leaves no comment
        // behind. Mentions stay null when none are given, while Attachments become an empty list.
        // An attachment Id that is not a decimal integer makes long.Parse throw before anything is
        // dispatched.
        await _commands.SendAsync(new AddComment
        {
            RecordingAttachmentId = recordingAttachmentId,
            Transcription = transcription,
            CommentId = commentId,
            IssueId = issueId,
            AuthorId = UserId,
            Text = model.Text,
            Mentions = model.Mentions?.Select(x => new AddComment.Mention
            {
                MentionedId = x.MentionedId,
                MentionedText = x.MentionedText,
                MentionedType = new CommentMentionType(x.MentionedType)
            }).ToArray(),
            Attachments = (model.Attachments ?? [])
                .Select(x => new AddComment.Attachment
                {
                    Id = long.Parse(x.Id),
                    IssueId = x.IssueId,
                    IssueOwnerId = x.IssueOwnerId,
                    CollaboratorUserId = x.CollaboratorUserId,
                    Name = x.Name,
                    Extension = x.Extension,
                    Size = x.Size,
                    ThumbnailAvailable = x.ThumbnailAvailable,
                    Uploaded = !x.IsLoading
                })
                .ToList()
        });

        // For example, a comment with a recording returns { commentId, recordingUrl: { url },
        // recordingTranscription: { Text, Confidence } }. Without a recording, both of the last
        // two are null.
        return Created($"issues/{issueId}/comments/{commentId}", new
        {
            commentId = commentId.ToString(),
            recordingUrl = recordingAttachmentId.HasValue ? new { url = recordingUrl } : null,
            // `null` when transcription is unavailable, else the transcript with its confidence.
            recordingTranscription = transcription is { }
                ? new { transcription.Text, transcription.Confidence }
                : null
        });
    }

    /// <summary>
    /// The stream passed in must be positioned at the start of the audio. The file-extension string
    /// is converted into an encoding value here rather than being validated by the model.
    /// </summary>
    Task<Transcription> TranscribeRecording(string recordingLanguage, string recordingAudioEncoding, Stream recordingStream)
    {
        return _transcriptionService.Transcribe(new()
        {
            CommandStream = recordingStream,
            CommandLanguage = recordingLanguage,
            Encoding = AudioEncodings.FromFileExtension(recordingAudioEncoding),
            Context = new() { User = _userProfile }
        });
    }

    static RecordingTranscription MapTranscription(Transcription transcription)
    {
        // Null and failed results both yield null. Callers therefore treat "no transcript" the
        // same way in the command and in the response.
        if (transcription is null || transcription.Failed)
            return null;

        // A null formatted text is stored as an empty string, so a successful transcription always
        // carries non-null text with its confidence.
        return new()
        {
            Text = TranscriptionText.Format(transcription) ?? string.Empty,
            Confidence = transcription.Confidence
        };
    }

    [HttpPost("{commentId}")]
    public async Task EditComment(
        [FromRoute] Id<Issue> issueId,
        [FromRoute] Id<Comment> commentId,
        [FromForm] EditCommentModel model)
    {
        // The edit is sent as one text-content change that replaces the comment's text. Mentions
        // are passed as given, including null.
        await _commands.SendAsync(new ChangeComment
        {
            CommentId = commentId,
            Mentions = model.Mentions?.Select(x => new ChangeComment.Mention
            {
                MentionedId = x.MentionedId,
                MentionedText = x.MentionedText,
                MentionedType = new CommentMentionType(x.MentionedType)
            }).ToArray(),

            IssueId = issueId,
            EditorId = UserId,
            Changes = new[] { new ChangeComment.TextContentChange { Text = model.Text } }
        });
    }

    // Transcribes a recording sent for an existing comment and stores the transcript on the comment.
    [HttpPost("{commentId}/transcription")]
    public async Task<ActionResult> TranscribeCommentRecording(
        [FromRoute] Id<Issue> issueId,
        [FromRoute] Id<Comment> commentId,
        TranscribeCommentRecordingModel model)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        // The recording arrives as a byte array and is transcribed in one call, with no storage
        // upload.
        var transcription = await _recordingTranscriptions.Transcribe(
            model.RecordingBytes, model.RecordingLanguage, model.RecordingAudioEncoding);

        // A failed transcription returns 503 and sends no command, so the stored transcript is
        // unchanged.
        if (transcription.Failed)
            return StatusCode(StatusCodes.Status503ServiceUnavailable);

        // A null text is stored as empty, but the response below returns transcription.Text as it
        // came back, so it can still be null.
        await _commands.SendAsync(new SetCommentTranscription
        {
            IssueId = issueId,
            CommentId = commentId,
            EditorId = UserId,
            Text = transcription.Text ?? string.Empty,
            Confidence = transcription.Confidence
        });

        return Ok(new
        {
            transcription.Text,
            transcription.Confidence
        });
    }

    [HttpDeleteAttribute("{commentId}")]
    public async Task DeleteComment([FromRoute] Id<Issue> issueId, [FromRoute] Id<Comment> commentId)
    {
        // Only the ids and the editor are sent, and the action returns no body.
        await _commands.SendAsync(new DeleteComment
        {
            CommentId = commentId,
            IssueId = issueId,
            EditorId = UserId
        });
    }

    // Source-generated LoggerMessage.
    static partial class Log
    {
        /// <summary>
        /// The exception is attached to the Error-level entry, so its type shows whether the upload
        /// timed out or the HTTP request failed.
        /// </summary>
        [LoggerMessage(0, LogLevel.Error, "Recording upload failed, remote storage unavailable")]
        public static partial void RecordingUploadFailed(ILogger logger, Exception exception);
    }
}
