/*
 * Asks to remove one custom section from a workgroup, carrying the removal time from the caller.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class DeleteWorkgroupSection : Command
{
    public Id<Workgroup> WorkgroupId { get; set; }
    public Id<WorkgroupSection> SectionId { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime RemovedAt { get; set; }
}
