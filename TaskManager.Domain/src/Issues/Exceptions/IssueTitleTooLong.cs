/*
 * Invalid-operation error that puts the given maximum into its message; passing 200 yields "Issue
 * title cannot be longer than 200".
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueTitleTooLong : InvalidOperation
{
    public IssueTitleTooLong(int maxLength)
        : base($"Issue title cannot be longer than {maxLength}")
    {
    }
}
