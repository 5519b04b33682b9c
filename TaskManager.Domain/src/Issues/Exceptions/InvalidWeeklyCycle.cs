/*
 * Domain assertion exception for weekly cycles, with the whole message supplied by the caller.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class InvalidWeeklyCycle : Exception, IDomainAssertionException
{
    public InvalidWeeklyCycle(string message) : base(message)
    {
    }
}
