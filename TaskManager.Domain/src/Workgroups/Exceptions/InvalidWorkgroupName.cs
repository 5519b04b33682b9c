/*
 * State error naming the rejected text when a workgroup name fails IsValidGroupName.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class InvalidWorkgroupName : InvalidObjectState
{
    public InvalidWorkgroupName(string name)
        : base($"Name [{name}] is not valid name for workgroup")
    {
    }
}
