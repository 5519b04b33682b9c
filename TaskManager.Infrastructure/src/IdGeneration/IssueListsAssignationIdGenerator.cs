/*
 * Builds the lists assignation id for a user and an issue as user id, issue id, then ':la', so
 * each pair gets one repeatable id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueListsAssignationIdGenerator : IGenerateIssueListsAssignationId
{
    public Id<IssueListsAssignation> GenerateForIssue(Id<User> userId, Id<Issue> issueId)
    {
        return $"{userId}:{issueId}:la";
    }
}
