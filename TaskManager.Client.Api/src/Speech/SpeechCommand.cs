/*
 * Holds one spoken command for transcription: the audio stream, its encoding, an optional sample
 * rate and language, and a context with the user and an optional list of collaborator names.
 */
using TaskManager.Application;

namespace TaskManager.Client.Api.Speech;

public class SpeechCommand
{
    public Stream CommandStream { get; set; } = null!;
    public int? SampleRate { get; set; } = null;
    public AudioEncoding Encoding { get; set; }
    public string? CommandLanguage { get; set; }
    public SpeechCommandContext? Context { get; set; } = null;
}

public record SpeechCommandContext
{
    public UserProfile User { get; init; } = null!;
    public IReadOnlyList<string>? CollaboratorsNames { get; set; } = null;
}
