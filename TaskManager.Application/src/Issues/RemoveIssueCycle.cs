/*
 * Command naming the issue whose cycle is removed and the editor removing it.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using EventSourcing.Commands;
using Domain.Issues;
using Domain.Users;

public class RemoveIssueCycle : Command
{
    public Id<Issue> IssueId { get; set; }

    public Id<User> EditorId { get; set; }
}
