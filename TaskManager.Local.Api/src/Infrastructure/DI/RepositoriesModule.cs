/*
 * Registers the event-sourced entity repository factory, rebuilt on every resolution, and two
 * components shared within a lifetime scope: the user mobilization message pool and the
 * attachments upload queue repository.
 */
using Autofac;
using TaskManager.Application.UsersEngagement;
using TaskManager.Infrastructure.Repositories;
using TaskManager.Local.Api.Infrastructure.Attachments;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class RepositoriesModule : Module {

        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<AutofacEventSourcedEntityRepositoryFactory>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<RandomUserMobilizationMessagePool>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<AttachmentsUploadQueueRepository>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
        }

    }

}
