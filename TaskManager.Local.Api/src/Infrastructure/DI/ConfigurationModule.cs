/*
 * Registers every public or internal type in this assembly whose name ends in "Configuration",
 * under the type itself and all its interfaces.
 */
using Autofac;
using TaskManager.Infrastructure.DI;
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class ConfigurationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // The filter matches on the type name only, so renaming a class can silently drop it from
        // the container.
        builder.RegisterAssemblyTypes([ThisAssembly])
            .PublicOrInternalOnly()
            .AsImplementedInterfaces()
            .AsSelf()
            .Where(x => x.Name.EndsWith("Configuration"));
    }
}
