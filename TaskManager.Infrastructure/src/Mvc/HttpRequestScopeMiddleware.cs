/*
 * Gives each request its own Autofac lifetime scope tagged HttpRequestScope.TAG. The scope is
 * nested under the request's existing Autofac scope when there is one, and under the root scope
 * otherwise. It also registers HttpRequestSourcedCommandsDispatcher, so IDispatchCommand resolved
 * during the request comes from it. RequestServices is swapped to the new scope for the rest of
 * the pipeline and the root scope is stored in HttpContext.Items. RequestServices is pointed back
 * at the parent scope before the new scope is disposed.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Mvc;

public class HttpRequestScopeMiddleware {
    private readonly RequestDelegate _next;
    private readonly ILifetimeScope _rootScope;

    public HttpRequestScopeMiddleware(RequestDelegate next, ILifetimeScope rootScope) {
        _next = next;
        _rootScope = rootScope;
    }

    public async Task Invoke(HttpContext context, IWebHostEnvironment env) {
        // Stays on the root scope when RequestServices is null or resolves no ILifetimeScope.
        ILifetimeScope parentScope = _rootScope;
        if (context.RequestServices is not null
            && context.RequestServices.GetService(typeof(ILifetimeScope)) is ILifetimeScope httpRequestScope) {
            parentScope = httpRequestScope;
        }

        using (var requestScope = parentScope.BeginLifetimeScope(
            HttpRequestScope.TAG,
            builder => {
                // Registrations made in a child scope take precedence over the parent's for
                // default resolution, so this dispatcher wins for IDispatchCommand within the
                // request.
                builder
                    .RegisterType<HttpRequestSourcedCommandsDispatcher>()
                    .As<IDispatchCommand>()
                    .AsSelf()
                    .AsImplementedInterfaces();
            })) {
            context.RequestServices = new AutofacServiceProvider(requestScope);
            // SetRootScope uses Items.Add, so it must run only once per context.
            context.SetRootScope(_rootScope);

            try {
                await _next(context);
            } finally {
                // Runs before the using block disposes requestScope, so components earlier in the
                // pipeline never get a provider over a disposed scope; the restored provider is a
                // new wrapper over parentScope.
                context.RequestServices = new AutofacServiceProvider(parentScope);
            }
        }
    }
}
