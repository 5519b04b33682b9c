/*
 * Domain assertion exception with a fixed message that the cycle is not running.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Cycles;

public class CycleNotStarted: Exception, IDomainAssertionException
{
    public CycleNotStarted(): base("Cycle isn't running")
    {
    }
}
