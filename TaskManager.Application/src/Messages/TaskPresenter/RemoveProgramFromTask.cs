/*
 * Message naming a program and its execution order to remove from the presented task; neither
 * value is validated.
 */
namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class RemoveProgramFromTask
    {
        public string ProgramName { get; }
        public int ProgramExecutionOrder { get; }

        public RemoveProgramFromTask(string programName, int programExecutionOrder)
        {
            ProgramName = programName;
            ProgramExecutionOrder = programExecutionOrder;
        }
    }
}
