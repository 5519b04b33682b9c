/*
 * Registers the power events source as a singleton. It also scans this assembly and registers
 * every concrete public or internal handler type as a singleton under its interfaces, so the
 * source receives them all as its handler collection.
 */
using System.Linq;
using Autofac;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api.Infrastructure.PowerEvents;

public class PowerEventsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<PowerEventsSource>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder
            .RegisterAssemblyTypes(ThisAssembly)
            .PublicOrInternalOnly()
            .Where(x => !x.IsAbstract && typeof(IHandlePowerEvent).IsAssignableFrom(x))
            .AsImplementedInterfaces()
            .SingleInstance();
    }
}
