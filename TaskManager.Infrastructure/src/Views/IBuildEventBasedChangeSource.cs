/*
 * Declares a builder that collects appended events or an enforced external change, and exposes the
 * resulting IMaterializedViewChangeSource.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Views;

public interface IBuildEventBasedChangeSource
{
    void Append(IEvent @event);
    void EnforceExternalChange();
    IMaterializedViewChangeSource ChangeSource { get; }
}
