namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Marks an entity that owns an event stream of its own, so that a stream mapper is registered
    /// for it.
    /// </summary>
    public interface IAggregateRoot
    {
    }
}
