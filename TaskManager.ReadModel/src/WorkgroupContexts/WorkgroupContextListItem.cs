/*
 * DTO returned by the workgroup context queries. LastUsedTimeStamp holds Unix milliseconds and
 * stays null when unused or unset.
 */
namespace TaskManager.ReadModel.WorkgroupContexts;

public class WorkgroupContextListItem
{
    public string Id { get; set; }

    public string WorkgroupId { get; set; }

    public string Name { get; set; }

    public string Color { get; set; }

    public bool HasBeenUsed { get; set; }

    public long? LastUsedTimeStamp { get; set; }
}
