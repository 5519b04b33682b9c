// Stand-in for the Serilog.Sinks.Http package (not served by NuGet here): writes a batch of formatted events as one payload.
namespace Serilog.Sinks.Http;

public interface IBatchFormatter
{
    void Format(IEnumerable<string> logEvents, TextWriter output);
}
