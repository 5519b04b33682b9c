// Stand-in for the Serilog.Sinks.Http package (not served by NuGet here): formats a batch as a JSON array.
namespace Serilog.Sinks.Http.BatchFormatters;

/// <summary>
/// Writes the events of a batch as one JSON array; an event longer than the limit is left out.
/// </summary>
public class ArrayBatchFormatter : IBatchFormatter
{
    private readonly long? _eventBodyLimitBytes;

    public ArrayBatchFormatter(long? eventBodyLimitBytes = 256 * 1024)
    {
        _eventBodyLimitBytes = eventBodyLimitBytes;
    }

    public void Format(IEnumerable<string> logEvents, TextWriter output)
    {
        ArgumentNullException.ThrowIfNull(logEvents);
        ArgumentNullException.ThrowIfNull(output);

        output.Write('[');
        var delimiter = "";
        foreach (var logEvent in logEvents)
        {
            if (string.IsNullOrWhiteSpace(logEvent))
                continue;
            if (_eventBodyLimitBytes.HasValue && System.Text.Encoding.UTF8.GetByteCount(logEvent) > _eventBodyLimitBytes.Value)
                continue;

            output.Write(delimiter);
            output.Write(logEvent.Trim());
            delimiter = ",";
        }
        output.Write(']');
    }
}
