/*
 * Turns an ICommand into a string. It is the counterpart of IDeserializeCommand.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands;

public interface ISerializeCommand
{
    string Serialize(ICommand command);
}
