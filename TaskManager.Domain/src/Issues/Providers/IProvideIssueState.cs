/*
 * Exposes an issue's current state.
 */
namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueState
{
    IssueState State { get; }
}
