/*
 * Immutable record holding a project's id and title as optional strings.
 */
namespace TaskManager.Client.Api.Issues.Models;

public record ProjectModel
{
    public string? Id { get; init; }

    public string? Title { get; init; }
}
