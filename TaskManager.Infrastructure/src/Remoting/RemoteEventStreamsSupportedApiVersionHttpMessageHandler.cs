/*
 * Passes the configured remote event streams API version to the base supported-API-version
 * handler.
 */
using TaskManager.Extensions.ApiVersioning;

namespace TaskManager.Infrastructure.Remoting;

public class RemoteEventStreamsSupportedApiVersionHttpMessageHandler(IConfigureRemoteEventStreams configuration)
    : SendSupportedApiVersionHttpMessageHandler(configuration.ApiVersion);
