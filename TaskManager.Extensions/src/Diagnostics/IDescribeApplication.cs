/*
 * A read-only view of the application's version, name and operating system, which ActivityScope
 * reads to tag activities.
 */
using System.Runtime.InteropServices;

namespace TaskManager.Extensions.Diagnostics
{
    public interface IDescribeApplication
    {
        string Version { get; }
        string ApplicationName { get; }
        string OsName { get; }
        OSPlatform OsPlatform { get; }
    }
}
