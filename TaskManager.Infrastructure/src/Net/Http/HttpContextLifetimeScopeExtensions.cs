/*
 * Stores the root Autofac scope in HttpContext.Items under a fixed key and reads it back. This
 * lets request code reach the root scope after RequestServices has been replaced by a per-request
 * scope.
 */
using Autofac;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Infrastructure.Net.Http;

public static class HttpContextLifetimeScopeExtensions {
    private static readonly string RootScopeKeyKey = "ping:root-scope";

    /// <summary>
    /// Items.Add throws if the key is already present, so call this only once per context.
    /// </summary>
    public static void SetRootScope(this HttpContext context, ILifetimeScope rootScope)
        => context.Items.Add(RootScopeKeyKey, rootScope);

    /// <summary>
    /// The as cast yields null when the stored value is not an ILifetimeScope.
    /// </summary>
    public static ILifetimeScope GetRootScope(this HttpContext context)
        => context.Items[RootScopeKeyKey] as ILifetimeScope;
}
