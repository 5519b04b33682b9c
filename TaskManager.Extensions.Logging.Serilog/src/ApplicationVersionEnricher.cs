/*
 * Adds the application name and version from an IDescribeApplication to each log event. Both
 * properties are built once in the constructor and reused for every event, so the descriptor is
 * read only at construction.
 */
using TaskManager.Extensions.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace TaskManager.Extensions.Logging.Serilog.Enrichers;

public class ApplicationVersionEnricher : ILogEventEnricher
{
    private readonly LogEventProperty _appVersionProperty;
    private readonly LogEventProperty _appNameProperty;



    public ApplicationVersionEnricher(IDescribeApplication applicationDescriptor)
    {
        var version = applicationDescriptor.Version;
        _appVersionProperty = new LogEventProperty("ApplicationVersion", new ScalarValue(version));
        _appNameProperty = new LogEventProperty("ApplicationName", new ScalarValue(applicationDescriptor.ApplicationName));
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // An ApplicationName or ApplicationVersion already on the event is kept rather than
        // overwritten.
        logEvent.AddPropertyIfAbsent(_appNameProperty);
        logEvent.AddPropertyIfAbsent(_appVersionProperty);
    }
}
