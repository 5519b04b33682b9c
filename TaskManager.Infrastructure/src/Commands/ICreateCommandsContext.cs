/*
 * A factory for ICommandsContext. The context it returns is disposable, so callers dispose it.
 */
namespace TaskManager.Infrastructure.Commands;

public interface ICreateCommandsContext
{
    ICommandsContext Create();
}
