/*
 * Invalid-operation error with a fixed message saying the provided collaborator may not change an
 * issue parameter.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueParamChangeNotAllowed : InvalidOperation
{
    public IssueParamChangeNotAllowed()
        : base("Issue parameter cannot be changed by provided collaborator")
    {
    }
}
