/*
 * Command data for creating a context whose colour is chosen by a preset number, not by a colour
 * string.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class CreateContext : Command
{
    public Id<User> OwnerUserId { get; set; }
    public Id<Context> Id { get; set; }
    public string Name { get; set; }
    public int PresetNum { get; set; }
}
