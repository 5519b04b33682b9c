namespace TaskManager.EventSourcing.Events
{
    /// <summary>
    /// Event that ends a stream.
    /// </summary>
    public interface IRemoveStream : IEvent
    {
    }
}
