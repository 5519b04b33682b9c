namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents the issue tab to select.
/// </summary>
public class SetIssueTabModel
{
    /// <summary>
    /// Gets or sets the issue tab to select.
    /// </summary>
    public string? SelectedTab { get; set; }
}
