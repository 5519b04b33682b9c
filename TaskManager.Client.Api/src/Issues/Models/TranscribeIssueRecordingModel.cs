using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents an issue recording to transcribe.
/// </summary>
public record TranscribeIssueRecordingModel
{
    /// <summary>
    /// Gets or sets the recording bytes.
    /// </summary>
    [Required]
    public byte[] RecordingBytes { get; init; } = null!;

    /// <summary>
    /// Gets or sets the recording audio encoding.
    /// </summary>
    public string? RecordingAudioEncoding { get; init; }

    /// <summary>
    /// Gets or sets the recording language code.
    /// </summary>
    [Required]
    public string RecordingLanguage { get; init; } = null!;
}
