/*
 * Carries a required correlation token, set once at initialization.
 */
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Views;

public class MaterializedViewsChangeDescriptor
{
    public required IStateChangeCorrelationToken CorrelationToken { get; init; }
}
