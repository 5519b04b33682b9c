/*
 * Exposes whether help has been requested on an issue.
 */
namespace TaskManager.Domain.IssueHelpRequests;

public interface IIssueHelpRequests
{
    bool HelpRequested { get; }
}
