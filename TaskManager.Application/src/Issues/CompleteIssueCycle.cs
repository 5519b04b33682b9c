/*
 * Command naming the issue whose cycle is to be completed and the editor doing it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class CompleteIssueCycle : Command
    {
        public Id<Issue> IssueId { get; set; }
        public Id<User> EditorId { get; set; }
    }
}
