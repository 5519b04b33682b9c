namespace TaskManager.EventSourcing.Events
{
    /// <summary>
    /// Where applied events came from; passed to observers.
    /// </summary>
    public enum EventOrigin
    {
        Local,
        Remote,
        Migration,
        Queue
    }
}
