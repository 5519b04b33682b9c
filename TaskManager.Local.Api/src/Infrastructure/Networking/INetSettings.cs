/*
 * Reads the current user's Windows Internet Settings proxy values from the registry. Both
 * properties read the registry again on every access. Each falls back to its default, false or
 * null, when not on Windows, when the value is missing, or when reading or converting it throws.
 */
using Microsoft.Win32;
using System;

namespace TaskManager.Local.Api.Infrastructure.Networking
{
    internal static class INetSettings
    {
        public static bool IsProxyEnabled => GetRegistryValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable", false);

        public static string ProxyServer => GetRegistryValue<string>("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer", default);

        private static T GetRegistryValue<T>(string key, string valueName, T defaultValue)
        {
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    return defaultValue;
                }

                var registryValue = Registry.GetValue(key, valueName, null);

                if (registryValue is null)
                {
                    return defaultValue;
                }

                // Converts the stored registry value to the requested type; for ProxyEnable a
                // stored 1 becomes true and 0 becomes false.
                var asResult = Convert.ChangeType(registryValue, typeof(T));
                return (T)asResult;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
