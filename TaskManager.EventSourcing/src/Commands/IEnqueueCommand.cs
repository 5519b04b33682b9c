/*
 * Queues one command and returns its id; CommandsBus rejects repeated ids within a call.
 */
using System.Threading.Tasks;

namespace TaskManager.EventSourcing.Commands
{
    public interface IEnqueueCommand
    {
        Task<string> EnqueueCommand(ICommand command);
    }
}
