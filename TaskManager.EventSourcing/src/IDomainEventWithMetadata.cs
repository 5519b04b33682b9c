namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Domain event carrying the id of the command that produced it.
    /// </summary>
    public interface IDomainEventWithMetadata
    {
        long CommandId { get; }
    }
}
