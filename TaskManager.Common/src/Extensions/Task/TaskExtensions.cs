/*
 * Extension methods on Task. One accepts a task and returns without touching it. The other two
 * call ConfigureAwait(false), discard its result and hand back the same task instance.
 */
namespace TaskManager.Common.Extensions.Task;

public static class TaskExtensions
{
    public static void FireAndForget(this System.Threading.Tasks.Task task)
    {
    }

    public static System.Threading.Tasks.Task IgnoreCapturedContext(this System.Threading.Tasks.Task task)
    {
        task.ConfigureAwait(false);

        return task;
    }
    public static System.Threading.Tasks.Task<T> IgnoreCapturedContext<T>(this System.Threading.Tasks.Task<T> task)
    {
        task.ConfigureAwait(false);

		return task;
    }
}
