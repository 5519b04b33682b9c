/*
 * Carries what recognition produced for one issue. Title and description are required, while
 * assignee, due date, reminder and summary text may be left null.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

public record struct IssueParameters
{
    /// <summary>
    /// IssueId and SummaryText have setters, so they can be filled in after the rest is built.
    /// </summary>
    public Id<Issue> IssueId { get; set; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public CollaboratorParameter? Assignee { get; init; }
    public TaskManager.Common.Types.DateOnly? DueDate { get; init; }
    public DateTime? Reminder { get; init; }
    public string? SummaryText { get; set; }
}

public record CollaboratorParameter
{
    public required Id<User> UserId { get; init; }
    public required bool IsVirtual { get; init; }
}
