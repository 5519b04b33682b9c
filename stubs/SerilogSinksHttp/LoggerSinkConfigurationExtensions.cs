// Stand-in for the Serilog.Sinks.Http package (not served by NuGet here): the WriteTo extension that adds the durable HTTP sink.
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Sinks.Http;

namespace Serilog;

public static class LoggerSinkConfigurationExtensions
{
    /// <summary>
    /// All arguments are required here; the package defaults most of them.
    /// </summary>
    public static LoggerConfiguration DurableHttpUsingFileSizeRolledBuffers(
        this LoggerSinkConfiguration sinkConfiguration,
        string requestUri,
        string bufferBaseFileName,
        long? bufferFileSizeLimitBytes,
        int? retainedBufferFileCountLimit,
        int batchPostingLimit,
        ITextFormatter textFormatter,
        IBatchFormatter batchFormatter,
        LogEventLevel restrictedToMinimumLevel,
        IHttpClient httpClient)
    {
        ArgumentNullException.ThrowIfNull(sinkConfiguration);

        var sink = new DurableFileSizeRolledHttpSink(
            requestUri,
            bufferBaseFileName,
            bufferFileSizeLimitBytes,
            retainedBufferFileCountLimit,
            batchPostingLimit,
            textFormatter,
            batchFormatter,
            httpClient);

        return sinkConfiguration.Sink(sink, restrictedToMinimumLevel);
    }
}
