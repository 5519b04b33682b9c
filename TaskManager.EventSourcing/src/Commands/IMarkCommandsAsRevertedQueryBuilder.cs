/*
 * Builds a reversion-marking query from commands; the caller runs it later with Execute.
 */
using System.Collections.Generic;

namespace TaskManager.EventSourcing.Commands
{
    public interface IMarkCommandsAsRevertedQueryBuilder
    {
        IMarkCommandsAsRevertedQuery Build(IEnumerable<ICommand> commands);
    }
}
