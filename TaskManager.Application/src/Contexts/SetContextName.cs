/*
 * Command data to rename a context: the context, the editing user and the new name, which
 * ContextNameValidator also takes.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class SetContextName : Command
{
    public Id<Context> ContextId { get; set; }
    public Id<User> EditorId { get; set; }
    public string Name { get; set; }
}
