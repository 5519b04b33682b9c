/*
 * Holds a section's id, name and creation time, each required at creation and fixed after.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Workgroups;

public class WorkgroupSection : IEntity
{
    public required Id<WorkgroupSection> Id { get; init; }
    public required string Name { get; init; }
    public required DateTime CreatedAt { get; init; }
}
