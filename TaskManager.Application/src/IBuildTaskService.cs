/*
 * Contract for handling a BuildTask message asynchronously.
 */
using System.Threading.Tasks;

namespace TaskManager.Application;

public interface IBuildTaskService
{
    Task Handle(BuildTask msg);
}
