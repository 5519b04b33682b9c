/*
 * Attaches the ambient Activity's identifiers and its "appName" and "appVersion" baggage items to
 * each Serilog log event. The extension method registers the enricher on a LoggerConfiguration.
 * When no Activity is current, fixed strings of the same shape are written instead, so every event
 * carries all six properties. AddPropertyIfAbsent means any property the event already has is
 * kept.
 */
using System.Diagnostics;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace TaskManager.Extensions.Logging.Serilog.Enrichers;

public static class ActivityEnricherExtensions
{
    public static LoggerConfiguration EnrichWithActivity(this LoggerConfiguration configuration)
    {
        // The same configuration is returned so the call can be chained with other configuration
        // calls.
        configuration.Enrich.With(new ILogEventEnricher[]
        {
            new ActivityEnricher(),
        });

        return configuration;
    }
}
public class ActivityEnricher : ILogEventEnricher
{
    public ActivityEnricher()
    {
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Activity.Current flows with the async context, so the values come from the operation
        // active where the event is enriched.
        var activity = Activity.Current;

        var appName = string.Empty;
        var appVersion = string.Empty;
        if (activity != null)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Activity", activity.Id));
            // "Activity" and "ActivityId" both receive the same activity.Id value under two names.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityId", activity.Id));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityRootId", activity.TraceId.ToHexString()));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivitySpanId", activity.SpanId.ToHexString()));

            // GetBaggageItem returns null when the item is absent. Coalescing to an empty string
            // keeps the property present.
            appName = activity.GetBaggageItem("appName") ?? "";
            appVersion = activity.GetBaggageItem("appVersion") ?? "";
        }

        // To make sure the structured logs contains all the properties
        else
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Activity", "00-00000000000000000000000000000000-0000000000000000-00"));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityId", "00-00000000000000000000000000000000-0000000000000000-00"));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityRootId", "00000000000000000000000000000000"));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivitySpanId", "0000000000000000"));
        }

        // These two are added on every path. They are empty when there is no activity or no
        // matching baggage item.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityAppName", appName));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ActivityAppVersion", appVersion));
    }
}
