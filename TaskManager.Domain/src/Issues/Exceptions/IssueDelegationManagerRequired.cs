/*
 * Invalid-permissions error with a fixed message demanding an issue delegation manager.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueDelegationManagerRequired : InvalidPermissions
{
    public IssueDelegationManagerRequired()
        : base("Issue delegation manager required")
    {
    }
}
