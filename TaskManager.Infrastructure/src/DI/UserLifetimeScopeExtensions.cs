/*
 * Creates per-user Autofac child scopes. Each scope gets the user's profile, a user events stream
 * scope, an identifier generator chosen for that user and a correlation id applicator, each shared
 * within the scope. The BeginUserLifetimeScope overloads all lead to the one that takes an
 * optional extra configuration callback, and that callback runs before the user services are
 * registered.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Common.IdGeneration;
using TaskManager.Application;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.IdGeneration;

namespace TaskManager.Infrastructure.DI;

public static class UserLifetimeScopeExtensions
{
    public static ContainerBuilder SetupUserScopeServices(this ContainerBuilder userScopeBuilder, UserProfile profile)
    {
        // When profile is null nothing is registered here, so resolving UserProfile depends on a
        // parent scope's registration. The identifier generator factory below needs that profile.
        if (profile != null)
        {
            userScopeBuilder
                .RegisterInstance(profile)
                .As<UserProfile>();
        }

        userScopeBuilder
            .RegisterType<UserEventsStreamScope>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        // The factory resolves the profile and logger factory when the generator is first
        // requested in the scope, not when the scope is built.
        userScopeBuilder
            .Register(container =>
            {
                var loggingFactory = container.Resolve<ILoggerFactory>();
                var userProfile = container.Resolve<UserProfile>();
                var provider = UserProfileIdentifiersGeneratorsRegistry.GetInstance(loggingFactory);

                return provider.GetForUser(userProfile);
            })
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        userScopeBuilder
            .RegisterType<UserEventsCorrelationIdApplicator>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        return userScopeBuilder;
    }

    public static ILifetimeScope BeginUserLifetimeScope(this ILifetimeScope rootScope, UserProfile profile)
    {
        return rootScope.BeginUserLifetimeScope("ping:user-profile", profile);
    }

    public static ILifetimeScope BeginUserLifetimeScope(this ILifetimeScope rootScope, string tag, UserProfile profile)
    {
        return rootScope.BeginUserLifetimeScope(tag, profile, null);
    }

    public static ILifetimeScope BeginUserLifetimeScope(
        this ILifetimeScope rootScope, string tag, UserProfile profile, Action<ContainerBuilder>? scopeBuilder)
    {
        var scope = rootScope.BeginLifetimeScope(tag, userScopeBuilder =>
        {
            // The caller's callback runs first, so for the same service type the user services
            // registered afterwards take precedence, because Autofac uses the last registration by
            // default.
            scopeBuilder?.Invoke(userScopeBuilder);
            userScopeBuilder.SetupUserScopeServices(profile);
        });

        return scope;
    }
}
