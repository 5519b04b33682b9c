/*
 * Adds a host-environment check that is true when the environment name equals Alpha in any casing,
 * for example alpha or ALPHA.
 */
using Microsoft.Extensions.Hosting;

namespace TaskManager.Extensions.Hosting
{
    public static class EnvironmentExtensions
    {
        public static bool IsAlpha(this IHostEnvironment env)
        {
            return string.Equals(env.EnvironmentName, "Alpha", StringComparison.OrdinalIgnoreCase);
        }
    }
}
