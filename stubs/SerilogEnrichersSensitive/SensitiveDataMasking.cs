// Stand-in for the Serilog.Enrichers.Sensitive package (not served by NuGet here): only the members
// that the local API's Program.cs calls. The enricher masks, with the configured operators, the string values
// of a log event's properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Enrichers.Sensitive;

public enum MaskingMode
{
    Globally,
    InArea
}

public class MaskingResult
{
    public bool Match { get; init; }
    public string Result { get; init; }
}

public interface IMaskingOperator
{
    MaskingResult Mask(string input, string mask);
}

public class EmailAddressMaskingOperator : IMaskingOperator
{
    private static readonly Regex EmailRegex = new(@"[\w.+-]+@[\w-]+(\.[\w-]+)+", RegexOptions.Compiled);

    public MaskingResult Mask(string input, string mask)
    {
        var result = EmailRegex.Replace(input, mask);
        return new MaskingResult { Match = result != input, Result = result };
    }
}

public class SensitiveDataEnricherOptions
{
    public MaskingMode Mode { get; set; } = MaskingMode.Globally;
    public string MaskValue { get; set; } = "***MASKED***";
    public List<IMaskingOperator> MaskingOperators { get; set; } = new() { new EmailAddressMaskingOperator() };
}

public class SensitiveDataEnricher : ILogEventEnricher
{
    private readonly SensitiveDataEnricherOptions _options;

    public SensitiveDataEnricher(SensitiveDataEnricherOptions options) => _options = options;

    /// <summary>
    /// This stub never reads Mode, so InArea masks the same as Globally here, whereas the real
    /// enricher in InArea masks only inside a sensitive area.
    /// </summary>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        foreach (var property in logEvent.Properties.ToList())
        {
            if (property.Value is ScalarValue { Value: string text })
            {
                var masked = _options.MaskingOperators.Aggregate(text, (value, op) =>
                {
                    var result = op.Mask(value, _options.MaskValue);
                    return result.Match ? result.Result : value;
                });
                if (masked != text)
                {
                    logEvent.AddOrUpdateProperty(new LogEventProperty(property.Key, new ScalarValue(masked)));
                }
            }
        }
    }
}

public static class SensitiveDataEnricherConfigurationExtensions
{
    public static LoggerConfiguration WithSensitiveDataMasking(
        this LoggerEnrichmentConfiguration enrichmentConfiguration,
        Action<SensitiveDataEnricherOptions> configure)
    {
        var options = new SensitiveDataEnricherOptions();
        configure(options);
        return enrichmentConfiguration.With(new SensitiveDataEnricher(options));
    }
}
