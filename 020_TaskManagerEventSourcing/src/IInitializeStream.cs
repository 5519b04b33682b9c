namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Marks the event that opens an entity's stream.
    /// </summary>
    public interface IInitializeStream : IEvent
    {
    }
}
