/*
 * Declares a builder that turns a sequence of ICommand objects into an
 * IRemoveCommandsChangelogQuery.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

public interface IBuildRemoveCommandsChangelogQuery
{
    IRemoveCommandsChangelogQuery Build(IEnumerable<ICommand> commands);
}
