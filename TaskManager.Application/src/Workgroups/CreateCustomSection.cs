/*
 * Asks to add a custom section to a workgroup; the caller supplies the new section's id, name and
 * creation time.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class CreateCustomSection : Command
{
    public Id<User> CreatorUserId { get; set; }
    public Id<Workgroup> WorkgroupId { get; set; }
    public Id<WorkgroupSection> SectionId { get; set; }
    public string Name { get; set; }
    public DateTime CreatedAt { get; set; }
}
