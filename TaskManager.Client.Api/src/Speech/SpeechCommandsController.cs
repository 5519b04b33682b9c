/*
 * Turns an uploaded voice command into a draft issue: the audio bytes are both uploaded as a
 * recording attachment and transcribed. The transcript is then passed to a per-user parameter
 * recognizer and to a create-command builder. The upload, the recognition and the builder run
 * concurrently and are joined before any of their results are used. The recording URL, the
 * builder's title and transcription text, and the recognized title, description, assignee, due
 * date and reminder are then merged into one response. The issue id and attachment id are
 * generated up front and shared by the upload, the recording URL, the transcription log and the
 * returned draft.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Google.Api.Gax;
using Google.Cloud.Speech.V1;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Speech.Contract;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Logging;
using TaskManager.Identity;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Contract;
namespace TaskManager.Client.Api.Speech
{
    [Route("speech/commands")]
    public partial class SpeechCommandsController : UserSpecificController
    {
        /// <summary>
        /// Caps the recording upload alone; transcription and parameter recognition are not bound
        /// by this limit.
        /// </summary>
        private static readonly TimeSpan RecordingUploadTimeout =
            TimeSpan.FromSeconds(30);

        private readonly ITranscribeSpeechCommand _transcriptionService;
        private readonly IBuildIssueCreateCommand _issueCreateCommandBuilder;
        private readonly IGenerateIdentifier _attachmentsIdGenerator;
        private readonly IReadModel _readModel;
        private readonly ICreateIssueRecordingUrl _recordingUrlGenerator;
        private readonly IUploadFileToStorage _uploadFileToStorage;
        private readonly IGenerateIssueId _issuesIds;
        private readonly UserProfile _userProfile;
        private readonly TranscribedIssueCreationCommandsLogger _issuesTranscriptionLogger;
        private readonly ICreateIssueParametersRecognitionEngine _issueParametersRecognitionEngineFactory;
        private readonly ILogger _logger;

        public SpeechCommandsController(
            ITranscribeSpeechCommand transcriptionService,
            IBuildIssueCreateCommand issueCreateCommandBuilder,
            IGenerateIssueId issuesIds,
            IUploadFileToStorage uploadFileToStorage,
            ICreateIssueRecordingUrl recordingUrlGenerator,
            IGenerateIdentifier attachmentsIdGenerator,
            IReadModel readModel,
            UserProfile userProfile,
            TranscribedIssueCreationCommandsLogger issuesTranscriptionLogger,
            ICreateIssueParametersRecognitionEngine issueParametersRecognitionEngineFactory,
            ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Speech.Commands.Issues.Parse");
            _transcriptionService = transcriptionService;
            _issueCreateCommandBuilder = issueCreateCommandBuilder;
            _issuesIds = issuesIds;
            _uploadFileToStorage = uploadFileToStorage;
            _recordingUrlGenerator = recordingUrlGenerator;
            _attachmentsIdGenerator = attachmentsIdGenerator;
            _readModel = readModel;
            _userProfile = userProfile;
            _issuesTranscriptionLogger = issuesTranscriptionLogger;
            _issueParametersRecognitionEngineFactory = issueParametersRecognitionEngineFactory;
        }

        /// <summary>
        /// The engine comes from the query string and defaults to Openrouter; invalid model state
        /// returns 400 before any id is generated or any upload is started.
        /// </summary>
        [HttpPost("issues/parse")]
        public async Task<ActionResult> ParseIssueParams(
            CreateIssueSpeechCommandRequest request,
            CancellationToken cancellationToken,
            [FromQuery] RecognitionEngine parametersRecognitionEngine = RecognitionEngine.Openrouter)
        {
            if (!ModelState.IsValid) return BadRequest(ModelState);

            var recognitionContext = new RecognitionContextParams
            {
                WorkgroupId = request.Context?.WorkgroupId
            };

            // Awaited before any stream or upload exists, so a failure here ends the request
            // before anything is stored.
            var issueParamsRecognizer = await _issueParametersRecognitionEngineFactory.CreateForUser(
                (Id<User>)Request.GetUserId(),
                recognitionContext,
                parametersRecognitionEngine);

            // Two separate streams over the same byte array are needed because the upload and the
            // transcription read concurrently, and a shared stream would let one reader move the
            // other's position.
            await using var speechStream = new MemoryStream(request.SpeechCommandBytes);

            await using var issueTranscriptionStream = new MemoryStream(request.SpeechCommandBytes);
            // Generated before the upload so that the storage path, the temporary URL, the log row
            // and the returned Id all use the same values.
            var issueId = _issuesIds.GenerateNext();
            var attachmentId = _attachmentsIdGenerator.Next();

            // Linked to the request token, so either a client abort or the 30-second limit cancels
            // the upload.
            using var uploadCts =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            uploadCts.CancelAfter(RecordingUploadTimeout);

            // Started but not awaited, so the upload overlaps the collaborator query and the
            // transcription; its exceptions surface only at the join.
            var recordingUploadTask =
                _uploadFileToStorage.UploadRecording(
                    _userProfile,
                    UserId,
                    attachmentId.ToString(),
                    issueId,
                    issueTranscriptionStream,
                    uploadCts.Token);

            var transcriptionService = _transcriptionService;
            var speechCommand = new SpeechCommand
            {
                CommandStream = speechStream,
                CommandLanguage = request.CommandLanguage,
                Encoding = AudioEncodings.FromFileExtension(request.CommandAudioEncoding),
                Context = new SpeechCommandContext
                {
                    User = _userProfile,
                    CollaboratorsNames = await _readModel.Query(
                        new AllRealCollaboratorsDisplayNamesQuery(_userProfile.UserId)
                    )
                }
            };
            // Awaited directly and outside the try, so a transcription exception is not turned
            // into 503 and propagates from the action.
            var transcription = await transcriptionService.Transcribe(speechCommand);

            var transcriptionParamsResponse = issueParamsRecognizer.RecognizeParameters(
                issueId, new TextLines(transcription.Lines), cancellationToken);

            // Returns at once and stores the lines joined with ". ", for example ["Buy milk",
            // "tomorrow"] becomes "Buy milk. tomorrow".
            _issuesTranscriptionLogger.Log(
                issueId, string.Join(". ", transcription.Lines), transcription.Confidence);

            var transcriptionCommandBuilder = _issueCreateCommandBuilder.BuildFromTranscription(
                transcription,
                attachmentId);

            try
            {
                // An HttpRequestException or OperationCanceledException from any of the three
                // tasks, including recognition cancelled by the request, produces 503; other
                // exception types propagate.
                await Task.WhenAll(transcriptionParamsResponse, recordingUploadTask, transcriptionCommandBuilder);
            }
            catch (Exception e) when (e is HttpRequestException or OperationCanceledException)
            {
                Log.RecordingUploadFailed(_logger, e);
                return StatusCode(503);
            }

            // The join has completed, so these awaits only read results; the upload result's token
            // is what the temporary URL is built from.
            var recordingUploadResult = await recordingUploadTask;
            var recordingUrl =
                _recordingUrlGenerator.CreateDescriptionRecordingTemporaryUrl(
                    attachmentId.ToString(),
                    UserId,
                    issueId,
                    recordingUploadResult.Token);

            CreateIssueV2 createIssueCommand = await transcriptionCommandBuilder;
            // Overrides any id set by the builder so the draft matches the id used for the upload.
            createIssueCommand.Id = issueId;
            // The recording is always the first description entry; a builder transcription and
            // then a recognized description are appended after it, in that order.
            var descriptionContent = new List<IssueData.DescriptionContent>
                {
                    new IssueData.RecordingDescriptionContent
                    {
                        Recording = new IssueData.RecordingAttachment
                        {
                            Url = recordingUrl,
                            AttachmentId = attachmentId.ToString()
                        }
                    }
                };
            if (createIssueCommand.DescriptionTranscription != null)
                descriptionContent.Add(
                    new IssueData.TranscriptionDescriptionContent
                    {
                        Confidence = createIssueCommand.DescriptionTranscription.Confidence,
                        Text = createIssueCommand.DescriptionTranscription.Text
                    });

            // When transcription succeeded the title starts as null; a non-blank recognized title
            // replaces it in either case.
            string? title = transcription.Failed ? createIssueCommand.Title : null;
            AssigneeModel? assignee = null;
            DateTime? dueDate = null;
            DateTime? reminder = null;

            // If Recognized is false, the assignee, due date and reminder stay null, and the
            // description holds only the recording plus any builder transcription.
            ParametersRecognitionResult recognitionResult = await transcriptionParamsResponse;
            if (recognitionResult.Recognized)
            {
                var issueParams = recognitionResult.Parameters;

                #region Set Task Parameters

                if (!string.IsNullOrWhiteSpace(issueParams.Title))
                    title = issueParams.Title;

                if (issueParams.Description != null)
                    descriptionContent.Add(
                        new IssueData.TextDescriptionContent
                        {
                            Text = issueParams.Description
                        });

                // If the read model has no collaborator for the recognized user id, the assignee
                // stays null; the display name is taken from the read model.
                if (issueParams.Assignee != null)
                {
                    var collaborator = await
                        _readModel.Query(
                            new CollaboratorByUserIdQuery(
                                issueParams.Assignee.UserId));
                    if (collaborator != null)
                        assignee =
                            new AssigneeModel
                            {
                                UserId = collaborator.UserId,
                                DisplayName = collaborator.DisplayName
                            };
                }

                dueDate = issueParams.DueDate?.ToDateTime();
                reminder = issueParams.Reminder;

                #endregion
            }


            // The description list is sent under the property name Desription.
            return Ok(
                new
                {
                    Id = issueId,
                    Title = title,
                    Desription = descriptionContent,
                    Assignee = assignee,
                    DueDate = dueDate,
                    Reminder = reminder
                });
        }

        private static partial class Log
        {
            [LoggerMessage(
                EventId = 0,
                Level = LogLevel.Error,
                Message = "Recording upload failed, remote storage unavailable")]
            public static partial void RecordingUploadFailed(ILogger logger, Exception exception);
        }
    }
}
