/*
 * Holds recognized summary text, which stays null in a default value.
 */
namespace TaskManager.Infrastructure.Recognition.Issues.Summary;

public readonly record struct IssueSummary
{
    public string? Text { get; init; }
}
