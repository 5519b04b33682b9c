/*
 * Registers the public users catalog once per lifetime scope, and the same instance is returned
 * for its concrete type and for its interfaces.
 */
using Autofac;
using TaskManager.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class SearchModule : Module {

        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<PublicUsersCatalog>()
                .AsImplementedInterfaces()
                .AsSelf()
                .InstancePerLifetimeScope();
        }

    }

}
