/*
 * Domain assertion exception carrying no message, created only through its parameterless
 * constructor.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class RequesterEditorRequired : Exception, IDomainAssertionException
{
    public RequesterEditorRequired()
    {
    }
}
