/*
 * Exposes the delay value set on an issue.
 */
namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueDelay
{
    Delay Delay { get; }
}
