namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents the transcribed issue text.
/// </summary>
public class DescriptionTranscriptionModel
{
    /// <summary>
    /// Gets or sets the transcribed issue text.
    /// </summary>
    public string? Text { get; set; }
}
