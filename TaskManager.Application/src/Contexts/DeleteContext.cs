/*
 * Command data naming the context to delete and the user who performs the deletion.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class DeleteContext : Command
{
    public Id<Context> ContextId { get; set; }
    public Id<User> EditorId { get; set; }
}
