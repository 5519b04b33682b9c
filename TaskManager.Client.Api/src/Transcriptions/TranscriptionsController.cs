/*
 * Transcribes an uploaded recording for the current user and returns the formatted text with its
 * confidence. The request's bytes are wrapped in a stream, and the encoding is derived from a
 * file-extension string through AudioEncodings. A SpeechCommand is built with a context holding
 * the user profile and the display names of the user's collaborators, read from the read model.
 * The transcription service then runs on that command while the stream is still open.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;
using Google.Api.Gax;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Speech;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Client.Api.Transcriptions;

public record TranscriptionRequest
{
    public byte[] RecordingBytes { get; init; }

    /// <summary>
    /// Read as a file extension, not an encoding name: "mp3" or ".MP3" give Mp3, and anything
    /// unrecognised gives Unspecified.
    /// </summary>
    public string RecordingAudioEncoding { get; init; }

    [Required]
    public string RecordingLanguage { get; set; }
}

[Route("transcriptions")]
public class TranscriptionsController : UserSpecificController
{
    private readonly ITranscribeSpeechCommand
        _transcriptionService;

    private readonly IReadModel _readModel;

    private readonly Application.
        UserProfile _userProfile;

    public TranscriptionsController(
        ITranscribeSpeechCommand
            transcriptionService,
        IReadModel readModel,
        Application.UserProfile
            userProfile)
    {
        _transcriptionService =
            transcriptionService;
        _readModel = readModel;
        _userProfile = userProfile;
    }

    [HttpPost]
    public async Task<ActionResult>
        GetTranscription(
        TranscriptionRequest request)
    {
        // Returns 400 with the validation errors when model validation fails, for example when
        // RecordingLanguage is missing.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // The stream is disposed only after Transcribe and the response object are complete, so
        // the service can read the recording for the whole call.
        await using (Stream recordingStream =
            new MemoryStream(
                request.RecordingBytes))
        {
            var speechCommand =
                new SpeechCommand
                {
                    CommandStream =
                        recordingStream,
                    CommandLanguage =
                        request.RecordingLanguage,
                    Encoding =
                        AudioEncodings
                            .FromFileExtension(request.RecordingAudioEncoding)
                };

            var commandContext =
                new SpeechCommandContext
                {
                    User =
                        _userProfile,
                    CollaboratorsNames =
                        await _readModel.Query(
                            new AllRealCollaboratorsDisplayNamesQuery(
                                _userProfile.UserId))
                };

            speechCommand.Context =
                commandContext;

            var transcription =
                await
                    _transcriptionService.Transcribe(
                        speechCommand);

            return Ok(
                new
                {
                    Confidence =
                        transcription.Confidence,
                    Text =
                        TranscriptionText.Format(
                            transcription)
                });
        }
    }
}
