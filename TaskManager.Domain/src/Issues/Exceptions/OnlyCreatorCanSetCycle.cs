/*
 * Domain assertion exception about who may set a cycle, with a caller-supplied message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class OnlyCreatorCanSetCycle : Exception, IDomainAssertionException
{
    public OnlyCreatorCanSetCycle(string message) : base(message)
    {
    }
}
