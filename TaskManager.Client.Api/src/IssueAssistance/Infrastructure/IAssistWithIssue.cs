/*
 * Conversation with an assistant about an issue: start it, send user text and get the assistant's
 * reply, or fetch the earlier messages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure
{
    public interface IAssistWithIssue
    {
        Task<AssistantResponse> ReplyToUserText(string text);

        Task<IReadOnlyCollection<Message>> InitializeConversation();

        Task<IReadOnlyCollection<Message>> GetConversationHistory();
    }
}
