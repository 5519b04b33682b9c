/*
 * Returns a user's list assignation for an issue. It loads the stored one when it exists and
 * otherwise builds a new one from a generated id, the user's issues management mode and the issue
 * itself. A newly created assignation is only returned, not saved here, so the caller must persist
 * it through the repository.
 */
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
using TaskManager.Common;
using TaskManager.Application.Issues;
using TaskManager.Application.IssuesManagementModes;

namespace TaskManager.Application.IssueListsAssignations;

public class IssueListsAssignationProvider : IProvideIssueListsAssignation
{
    private readonly IIssueListsAssignationRepository _listsAssignations;
    private readonly IGenerateIssueListsAssignationId _issueListsAssignationIds;
    private readonly IIssuesManagementModesRepository _modes;

    public IssueListsAssignationProvider(
        IGenerateIssueListsAssignationId issueListsAssignationIds,
        IIssuesManagementModesRepository modes,
        IIssueListsAssignationRepository listsAssignations)
    {
        _issueListsAssignationIds = issueListsAssignationIds;
        _modes = modes;
        _listsAssignations = listsAssignations;
    }

    public IssueListsAssignation ProvideFor(Id<User> userId, IIssue issue)
    {
        var lifecycle = _listsAssignations.GetForIssue(userId, issue.Id);

        if (lifecycle is not null)
            return lifecycle;

        // The id and the mode are looked up only on this create path, after the repository found
        // nothing for this user and issue.
        var lifecycleId = _issueListsAssignationIds.GenerateForIssue(userId, issue.Id);
        var issuesManagementMode = _modes.GetByUserId(userId);

        return IssueListsAssignation.Create(
            lifecycleId,
            issue.Id,
            userId,
            issuesManagementMode,
            issue);
    }
}
