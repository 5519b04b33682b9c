/*
 * Derives an issue assistant conversation id from the owning user's id combined with the issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueAssistance;

public interface IGenerateIssueAssistantConversationId : IGenerateEntityIdentifier
{
    public Id<IssueAssistantConversation> Generate(Id<User> ownerId, Id<Issue> issueId);
}
