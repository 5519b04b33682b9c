using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents a request for recognizing and matching an issue summary from text.
/// </summary>
public class IssueSummaryRecognitionRequest
{
    /// <summary>
    /// Gets or sets the text to recognize issue parameters from.
    /// </summary>
    [Required]
    public string Text { get; set; } = null!;

    /// <summary>
    /// Gets or sets the existing issue parameters to match against.
    /// </summary>
    [Required]
    public ExistingIssueParameters IssueParameters { get; set; } = null!;

    /// <summary>
    /// Represents the existing issue parameters to match against.
    /// </summary>
    public record ExistingIssueParameters
    {
        /// <summary>
        /// These records use set rather than init, so the values can still change after creation.
        /// </summary>
        public string? Title { get; set; }
        public string? AssigneeName { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? Reminder { get; set; }
        public string? ProjectName { get; set; }
    }
}
