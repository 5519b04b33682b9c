/*
 * Returns the source command id as a nullable long, so callers must handle null.
 */
namespace TaskManager.Infrastructure.Commands;

public interface IProvideSourceCommandId
{
    long? GetSourceCommandId();
}
