/*
 * Captures an application descriptor's name once at construction; migration steps receive it as
 * their argument.
 */
using TaskManager.Extensions.Diagnostics;

namespace TaskManager.Client.Api.Migration;

public class ApplicationInfo
{
    public ApplicationInfo(IDescribeApplication applicationDescriptor)
    {
        Name = applicationDescriptor.ApplicationName;
    }

    public string Name { get; }
}
