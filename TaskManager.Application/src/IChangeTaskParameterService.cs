/*
 * Contract for changing one task's run count, period or priority, each passed as a string, or for
 * toggling its run count limiter. Every call names the task by id and takes a presenter agent.
 */
using AgentModel.Contract;
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IChangeTaskParameterService
{
    Task ChangeTaskRunCount(string runCount, Guid taskUId, IAgent presenter);
    
    Task ChangeTaskPeriod(string period, Guid taskUId, IAgent presenter);

    Task ChangeTaskPriority(string priority, Guid taskUId, IAgent presenter);
    
    Task SwitchRunCountLimiter(bool isEnabled, Guid taskUId, IAgent presenter);
}
