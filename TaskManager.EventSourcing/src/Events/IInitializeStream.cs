namespace TaskManager.EventSourcing.Events
{
    /// <summary>
    /// Event that opens a stream.
    /// </summary>
    public interface IInitializeStream : IEvent
    {
    }
}
