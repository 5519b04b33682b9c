/*
 * Contract for adding a named program to the component with the given id.
 */
namespace TaskManager.Application;

public interface IAddNewProgramService
{
    Task Add(Guid componentUId, string programName);
}
