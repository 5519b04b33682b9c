// Stand-in for the Serilog.Sinks.Http package (not served by NuGet here): the HTTP client the sink posts through.
namespace Serilog.Sinks.Http;

/// <summary>
/// Sends one batch of log events to the log server.
/// </summary>
public interface IHttpClient : IDisposable
{
    Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content);
}
