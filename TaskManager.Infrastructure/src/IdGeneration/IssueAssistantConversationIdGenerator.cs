/*
 * Builds a conversation id from the issue id, then the owner user id, then ':iac', giving one
 * repeatable id per issue and user pair.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueAssistance;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueAssistantConversationIdGenerator : IGenerateIssueAssistantConversationId
{
    public Id<IssueAssistantConversation> Generate(Id<User> ownerId, Id<Issue> issueId)
    {
        return $"{issueId}:{ownerId}:iac";
    }
}
