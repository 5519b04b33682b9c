using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Issues;

/// <summary>
/// Everything the personal list filters read from an issue.
/// </summary>
public interface IProvideIssueListData :
    IProvideIssueAssignee,
    IProvideIssueState,
    IProvideIssueDelay,
    IProvideIssueDeleteInfo,
    IProvideCycleInfo,
    IProvideIssueRequester,
    IProvideIssueAssigneeInvitation,
    IProvideManagementMode,
    IProvideIssueLockInfo
{
}
