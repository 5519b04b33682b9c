using TaskManager.ReadModel.Issues.Contract;
using static TaskManager.ReadModel.Issues.Contract.IssueData;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents recognized issue parameters.
/// </summary>
public class RecognizedIssueParameters
{
    /// <summary>
    /// Gets or sets the recognized issue identifier.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the recognized issue title.
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Gets or sets the recognized assignee user identifier.
    /// </summary>
    public string? AssigneeUserId { get; set; }

    /// <summary>
    /// Gets or sets the recognized assignee.
    /// </summary>
    public AssigneeModel? Assignee { get; set; }

    /// <summary>
    /// Gets or sets the recognized issue description contents.
    /// </summary>
    public IReadOnlyCollection<DescriptionContent>? DescriptionContents { get; set; }

    /// <summary>
    /// Gets or sets the recognized issue due date.
    /// </summary>
    public DateTime? DueDate { get; set; }

    /// <summary>
    /// Gets or sets the recognized issue reminder date.
    /// </summary>
    public DateTime? Reminder { get; set; }

    /// <summary>
    /// Gets or sets the recognized target list.
    /// </summary>
    public string? TargetList { get; set; }
}
