/*
 * Holds one process-wide description of the running application: its version, a name supplied by
 * the caller and the operating system detected at runtime. InitializeFromAssembly must run before
 * Instance is read, or Instance throws InvalidOperationException. Each call replaces the stored
 * descriptor. The OS fields are worked out once per descriptor, in the constructor, by probing the
 * runtime platform.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace TaskManager.Extensions.Diagnostics
{
    public class ApplicationDescriptor : IDescribeApplication
    {
        private static ApplicationDescriptor? _descriptor;
        public static IDescribeApplication Instance => _descriptor ?? throw new InvalidOperationException("ApplicationDescriptor has not been initialized");

        public string Version { get; }

        public string ApplicationName { get; }
        public string OsName { get; }
        public OSPlatform OsPlatform { get; }

        private ApplicationDescriptor(string version, string applicationName)
        {
            Version = version;
            ApplicationName = applicationName;

            (OsName, OsPlatform) = GetOsPlatformInfo();
        }

        /// <summary>
        /// Checks the platforms in a fixed order and returns the first match. If none of the four
        /// matches, it returns a custom platform named generic, so OsName is never null.
        /// </summary>
        private static Tuple<string, OSPlatform> GetOsPlatformInfo()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new("win", OSPlatform.Windows);
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return new("osx", OSPlatform.OSX);
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new("linux", OSPlatform.Linux);
            }

            return RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD) ? new("free-bsd", OSPlatform.FreeBSD) : new("generic", OSPlatform.Create("generic"));
        }

        public static void InitializeFromAssembly(Assembly assembly, string applicationName) =>
            _descriptor = new(assembly.GetName().Version?.ToString() ?? "1.0.0", applicationName);
    }
}
