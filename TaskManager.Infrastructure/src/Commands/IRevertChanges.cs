/*
 * Reverts changes that were not consented, returning a bool, or reverts the events of one command.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands;

public interface IRevertChanges
{
    bool RevertNotConsentedChanges(CancellationToken cancellationToken);

    void RevertCommandEvents(ICommand command);
}
