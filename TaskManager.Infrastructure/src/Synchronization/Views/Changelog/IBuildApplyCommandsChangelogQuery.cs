/*
 * Declares a builder that turns a sequence of ICommand objects into an
 * IApplyCommandsChangelogQuery.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

public interface IBuildApplyCommandsChangelogQuery
{
    IApplyCommandsChangelogQuery Build(IEnumerable<ICommand> commands);
}
