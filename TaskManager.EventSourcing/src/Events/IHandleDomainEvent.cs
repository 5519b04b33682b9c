/*
 * Handlers expose a HandlerType string; the generic form handles one domain event type.
 */
namespace TaskManager.EventSourcing.Events
{
    public interface IHandleDomainEvent
    {
        string HandlerType { get; }
    }

    public interface IHandleDomainEvent<TEvent> : IHandleDomainEvent
        where TEvent : IDomainEvent
    {
        void Handle(TEvent domainEvent);
    }
}
