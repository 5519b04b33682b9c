/*
 * Handles an issue's description: replacing its text, turning an uploaded recording into text, and
 * removing the recording. Edit and TranscribeRecording reject invalid model state with 400 before
 * anything is dispatched. The transcription path calls ITranscribeRecording first, and only on
 * success records the result as a command and echoes it back to the client.
 */
using System.Threading.Tasks;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Client.Api.Speech;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/description")]
public class IssueDescriptionController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly ITranscribeRecording _recordingTranscriptions;

    public IssueDescriptionController(IDispatchCommand commands,  ITranscribeRecording recordingTranscriptions) : base()
    {
        _commands = commands;
        _recordingTranscriptions = recordingTranscriptions;
    }

    [HttpPut]
    public async Task<ActionResult> Edit(Id<Issue> issueId, EditIssueDescriptionModel model)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        await _commands.SendAsync(new EditIssueDescription
        {
            Id = issueId,
            EditorId = UserId,
            Description = model.Description
        });

        return Ok();
    }

    [HttpPost("recording/transcription")]
    public async Task<ActionResult> TranscribeRecording(Id<Issue> issueId, TranscribeIssueRecordingModel model)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var transcription = await _recordingTranscriptions.Transcribe(model.RecordingBytes, model.RecordingLanguage, model.RecordingAudioEncoding);
        // A failed transcription ends the request here with 503 and dispatches no command, so the
        // issue is left unchanged.
        if (transcription.Failed)
        {
            return StatusCode(503);
        }
        
        // The command gets an empty string when the transcription has no text, while the response
        // below returns Text as it came, which may be null.
        await _commands.SendAsync(new SetIssueDescriptionTranscription
        {
            Id = issueId,
            EditorId = UserId,
            Text = transcription.Text ?? string.Empty,
            Confidence = transcription.Confidence
        });

        return Ok(new { Text = transcription.Text, Confidence = transcription.Confidence});
    }

    [HttpDelete("recording")]
    public async Task<ActionResult> RemoveRecording(Id<Issue> issueId)
    {
        await _commands.SendAsync(new RemoveIssueRecordingDescription
        {
            Id = issueId,
            EditorId = UserId
        });

        // Answers 202 Accepted rather than 200, with no body.
        return Accepted();
    }
}
