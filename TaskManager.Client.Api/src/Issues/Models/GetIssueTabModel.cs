namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents the currently selected issue tab.
/// </summary>
public class GetIssueTabModel
{
    /// <summary>
    /// Gets or sets the currently selected issue tab.
    /// </summary>
    public string? SelectedTab { get; set; }
}
