/*
 * Derives an issue's list assignation id from a user id and an issue id. It sits in the lifecycle
 * namespace but returns an IssueListsAssignations type.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueLifecycles;

public interface IGenerateIssueListsAssignationId : IGenerateEntityIdentifier
{
    public Id<IssueListsAssignation> GenerateForIssue(Id<User> userId, Id<Issue> issueId);
}
