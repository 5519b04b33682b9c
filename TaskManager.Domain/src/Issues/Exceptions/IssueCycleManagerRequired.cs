/*
 * Invalid-permissions error with a fixed message demanding an issue cycle manager.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueCycleManagerRequired : InvalidPermissions
{
    public IssueCycleManagerRequired()
        : base("Issue cycle manager required")
    {
    }
}
