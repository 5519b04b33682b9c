/*
 * Describes a state change by the correlation token it carries with it.
 */
namespace TaskManager.EventSourcing.Events
{
    public interface IStateChangeDescriptor
    {
        IStateChangeCorrelationToken CorrelationToken { get; }
    }
}
