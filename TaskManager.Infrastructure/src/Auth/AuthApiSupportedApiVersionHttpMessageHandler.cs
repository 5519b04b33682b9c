/*
 * Feeds the auth client's configured API version into the shared supported-version message
 * handler.
 */
using TaskManager.Extensions.ApiVersioning;

namespace TaskManager.Infrastructure.Auth;

public class AuthApiSupportedApiVersionHttpMessageHandler(IConfigureAuthClient configuration) :
    SendSupportedApiVersionHttpMessageHandler(configuration.ApiVersion);
