/*
 * Declares the materialized views changelog. Entries can be read per command and removed one at a
 * time, and the whole changelog can be reset. The changelog for a set of commands can also be
 * removed or applied inside a connection and transaction that the caller supplies.
 */
using System.Collections.Generic;
using System.Data;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

public interface IMaterializedViewsChangelog
{
    IEnumerable<IViewChangelogEntry> GetChangesByCommand(ICommand command);
    void Remove(IViewChangelogEntry changelogEntry);
    void Reset();
    void RemoveChangelogForCommands(IEnumerable<ICommand> commands, IDbConnection db, IDbTransaction transaction);
    void ApplyChangelogForCommands(IEnumerable<ICommand> commands, IDbConnection db, IDbTransaction transaction);
}
