/*
 * Command data to change a context's colour: the context, the editing user and the new colour
 * string.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class SetContextColor : Command
{
    public Id<Context> ContextId { get; set; }
    public Id<User> EditorId { get; set; }
    public string Color { get; set; }
}
