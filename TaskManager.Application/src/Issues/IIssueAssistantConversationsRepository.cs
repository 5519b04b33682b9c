/*
 * Adds fetching an issue's assistant conversation for an owner user to the event-sourced
 * repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueAssistance;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IIssueAssistantConversationsRepository
  : IEventSourcedEntityRepository<IssueAssistantConversation>
{
  IssueAssistantConversation GetForIssue(Id<User> ownerId, Id<Issue> issueId);
}
