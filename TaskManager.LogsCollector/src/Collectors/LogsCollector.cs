using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector.Collectors
{
    /// <summary>
    /// The logs collector under the name LogsPackageBuilder gives it; it finds the same files.
    /// </summary>
    internal class LogsCollector : TaskManager.LogsCollector.LogsCollector
    {
        public LogsCollector(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
        }
    }
}
