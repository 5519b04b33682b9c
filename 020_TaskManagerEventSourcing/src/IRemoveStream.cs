namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Marks the event that ends an entity's stream.
    /// </summary>
    public interface IRemoveStream : IEvent
    {
    }
}
