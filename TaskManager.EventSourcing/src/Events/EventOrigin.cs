namespace TaskManager.EventSourcing.Events
{
    /// <summary>
    /// Where applied events came from; passed to observers.
    /// </summary>
    public enum EventOrigin
    {
        Local,
        /// <summary>The name some callers use for Local.</summary>
        Spontaneous = Local,
        Remote,
        /// <summary>The name some callers use for Remote.</summary>
        History = Remote,
        /// <summary>The name some callers use for Remote.</summary>
        Propagated = Remote,
        /// <summary>The name some callers use for Remote.</summary>
        External = Remote,
        Migration,
        /// <summary>The name some callers use for Migration.</summary>
        ReactionToMultipleEvents = Migration,
        Queue
    }
}
