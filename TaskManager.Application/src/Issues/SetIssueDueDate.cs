/*
 * Command setting an issue's due date, with an optional moment at which it was set.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueDueDate : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime DueDate { get; set; }
    /// <summary>
    /// Not read by the handler shown.
    /// </summary>
    public DateTime? SetAtDate { get; set; }
}
