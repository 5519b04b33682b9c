/*
 * Contract for handling a Serializer.Deserialize message asynchronously.
 */
using System.Threading.Tasks;
using TaskManager.Application.Messages;

namespace TaskManager.Application;

public interface IOpenTaskFromFileService
{
    Task Handle(Serializer.Deserialize c);
}
