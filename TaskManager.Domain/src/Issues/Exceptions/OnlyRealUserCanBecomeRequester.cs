/*
 * Domain assertion exception with no message argument, built only through its parameterless
 * constructor.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class OnlyRealUserCanBecomeRequester : Exception, IDomainAssertionException
{
    public OnlyRealUserCanBecomeRequester()
    {
    }
}
