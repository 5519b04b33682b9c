/*
 * Lets a registration share one instance per lifetime scope tagged TAG, which
 * HttpRequestScopeMiddleware opens for each request; Autofac fails to resolve such a component
 * outside a scope carrying that tag.
 */
using Autofac.Builder;

namespace TaskManager.Infrastructure.Mvc;

public static class HttpRequestScope {
    public const string TAG = "ping:http-request-scope";

    public static IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle>
        InstancePerHttpRequest<TLimit, TActivatorData, TRegistrationStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> builder)
        => builder.InstancePerMatchingLifetimeScope(TAG);
}
