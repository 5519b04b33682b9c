/*
 * Autofac module that registers the user profiles store, the UserProfile and the user schema
 * upgrade service, each with its own lifetime.
 */
using Autofac;
using TaskManager.Application;
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class UserProfilesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder
            .RegisterType<UserProfilesStore>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // One UserProfile per lifetime scope, so every service resolved within the same scope
        // shares that instance.
        builder.RegisterType<UserProfile>().InstancePerLifetimeScope();

        builder
            .RegisterType<NoOpUserSchemaUpgradeService>()
            .AsImplementedInterfaces()
            .SingleInstance();
    }
}
