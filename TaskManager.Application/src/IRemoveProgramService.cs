/*
 * Contract for removing a program identified only by its name.
 */
namespace TaskManager.Application;

public interface IRemoveProgramService
{
    Task RemoveBy(string programName);
}
