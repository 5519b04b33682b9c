/*
 * Declares an asynchronous, cancellable activation of issue reminders, returning a Task to await.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Issues;

public interface IActivateIssuesReminders
{
    Task Activate(CancellationToken cancellationToken);
}
