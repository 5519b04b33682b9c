/*
 * Command asking that an issue's delegation be undone, naming the acting user.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RevertDelegation : Command
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
}
