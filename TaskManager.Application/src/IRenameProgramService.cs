/*
 * Contract for renaming a program from its old name to a new one.
 */
namespace TaskManager.Application;

public interface IRenameProgramService
{
    Task RenameBy(string oldName, string newName);
}
