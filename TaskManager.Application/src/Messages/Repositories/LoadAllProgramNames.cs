/*
 * Empty request; VerifyTaskService asks the program repository with it for all program names.
 */
namespace TaskManager.Application.Messages.Repositories
{
    internal class LoadAllProgramNames
    {
    }
}
