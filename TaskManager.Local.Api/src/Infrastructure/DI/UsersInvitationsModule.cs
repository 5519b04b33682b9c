/*
 * Registers UsersInvitationsDispatcher once per lifetime scope, resolvable as its own type and
 * through its interfaces, with one shared instance per scope.
 */
using Autofac;
using TaskManager.Infrastructure.UsersInvitations;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class UsersInvitationsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<UsersInvitationsDispatcher>().AsSelf().AsImplementedInterfaces().InstancePerLifetimeScope();
    }
}
