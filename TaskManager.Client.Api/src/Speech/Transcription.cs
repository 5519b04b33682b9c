/*
 * Result of the transcription chain, where Failed marks a recognition error and Lines is then left
 * empty.
 */
namespace TaskManager.Client.Api.Speech;

public record Transcription
{
    public IReadOnlyCollection<string> Lines { get; set; } = [];

    public double? Confidence { get; set; }

    public bool Failed { get; set; } = false;
}
