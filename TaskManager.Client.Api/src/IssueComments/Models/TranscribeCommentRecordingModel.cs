/*
 * Request to transcribe a recording: bytes and language are required and the encoding is optional.
 * [Required] rejects null but lets an empty byte array through.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.IssueComments.Models;

public record TranscribeCommentRecordingModel
{
    [Required]
    public byte[] RecordingBytes { get; init; } = null!;
    public string? RecordingAudioEncoding { get; init; }
    [Required]
    public string RecordingLanguage { get; init; } = null!;
}
