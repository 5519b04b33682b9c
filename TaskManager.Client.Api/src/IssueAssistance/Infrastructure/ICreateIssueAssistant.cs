/*
 * Asynchronously creates an issue assistant tied to one issue, one user and a language string.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure
{
    public interface ICreateIssueAssistant
    {
        Task<IAssistWithIssue> CreateAsync(Id<Issue> issueId, Id<User> userId, string language);
    }
}
