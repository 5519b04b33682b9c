using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents a request for recognizing issue parameters from text.
/// </summary>
public class IssueParametersRecognitionRequest
{
    /// <summary>
    /// Gets or sets the text for parameter recognition.
    /// </summary>
    [Required]
    public string Text { get; set; } = null!;

    /// <summary>
    /// Gets or sets the configuration for which fields should be included in the model.
    /// </summary>
    public RecognitionFieldsModel? RecognitionFields { get; set; }

    /// <summary>
    /// Title is a plain bool that defaults to false; the others are nullable and stay null when not
    /// sent.
    /// </summary>
    public class RecognitionFieldsModel
    {
        public bool Title { get; set; }
        public bool? Emoji { get; set; }
        public bool? Description { get; set; }
        public bool? AssigneeId { get; set; }
        public bool? Deadline { get; set; }
        public bool? Reminder { get; set; }
        public bool? ProjectId { get; set; }
        public bool? TargetList { get; set; }
    }
}
