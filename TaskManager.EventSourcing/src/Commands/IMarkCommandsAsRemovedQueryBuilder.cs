/*
 * Builds a removal-marking query from commands; the caller runs it later with Execute.
 */
using System.Collections.Generic;

namespace TaskManager.EventSourcing.Commands
{
    public interface IMarkCommandsAsRemovedQueryBuilder
    {
        IMarkCommandsAsRemovedQuery Build(IEnumerable<ICommand> commands);
    }
}
