/*
 * Produces assistant messages for an issue: an opening message from its parameters, or a reply to
 * a given message.
 */
using System.Threading.Tasks;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure
{
    public interface IProvideIssueAssistantAnswer
    {
        Task<Message> Initialize(IssueParameters issue);

        Task<Message> GetAssistantResponseMessage(IssueParameters issue, Message message);
    }
}
