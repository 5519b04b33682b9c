/*
 * Waits synchronously for a delay given as a TimeSpan, with a CancellationToken, and returns
 * nothing.
 */
namespace TaskManager.Infrastructure;

public interface IDelayHostedService
{
    void WaitForDelay(System.TimeSpan timeout, System.Threading.CancellationToken cancellationToken);
}
