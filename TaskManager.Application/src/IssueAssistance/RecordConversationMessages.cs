/*
 * Command data carrying a batch of conversation messages to record in one user's assistant
 * conversation about one issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueAssistance;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueAssistance;

public class RecordConversationMessages : Command
{
    public Id<User> UserId { get; set; }
    public Id<Issue> IssueId { get; set; }
    public IReadOnlyCollection<ConversationMessage> Messages { get; set; }
}
