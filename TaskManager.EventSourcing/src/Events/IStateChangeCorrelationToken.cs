/*
 * Wraps the string value that correlates one state change with others.
 */
namespace TaskManager.EventSourcing.Events
{
    public interface IStateChangeCorrelationToken
    {
        string Value { get; }
    }
}
