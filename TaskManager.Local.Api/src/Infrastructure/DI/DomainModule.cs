/*
 * Registers domain services with Autofac, each as a single container-wide instance: the avatar
 * variant selector, the issue delegation service and an events-type registry.
 */
using Autofac;
using TaskManager.Common;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using Module = Autofac.Module;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class DomainModule : Module
{
    protected override void Load(Autofac.ContainerBuilder builder)
    {
        builder.RegisterType<AvatarVariantSelector>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // The events-type registry is built on first resolve by scanning the domain assembly for
        // domain events, then reused for the container's lifetime.
        builder.Register(c =>
            {
                return EventsTypesRegistryBuilder.Build(TaskmanAssemblies.Domain, opt =>
                    opt.RegisterDomainEventsFromDomainAssemblies());
            })
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<TaskManager.Domain.Issues.Services.DelegateIssueService>()
            .AsImplementedInterfaces()
            .SingleInstance();
    }
}
