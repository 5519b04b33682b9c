/*
 * Flat list entry for a context, filled from the context details view by the context queries.
 */
namespace TaskManager.ReadModel.Contexts;

public class ContextListItem
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Color { get; set; }
    public bool HasBeenUsed { get; set; }
    public long? LastUsedTimeStamp { get; set; }
}
