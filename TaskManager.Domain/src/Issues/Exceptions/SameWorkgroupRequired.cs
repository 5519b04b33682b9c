/*
 * Invalid-operation error with a fixed message demanding the same workgroup.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class SameWorkgroupRequired : InvalidOperation
{
    public SameWorkgroupRequired()
        : base("Same workgroup required")
    {
    }
}
