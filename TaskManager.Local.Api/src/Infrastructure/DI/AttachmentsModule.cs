/*
 * Registers attachment services with Autofac. The URL builder is one instance for the whole
 * container, and the upload, duplication queue and duplication services are created per
 * dependency.
 */
using Autofac;
using TaskManager.Local.Api.Attachments;
using TaskManager.Local.Api.Infrastructure.Attachments;
using TaskManager.Application.Attachments;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class AttachmentsModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AttachmentUrlBuilder>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AddUploadedAttachmentService>().AsImplementedInterfaces();
            // Exposed only through AsSelf, so callers must depend on the concrete repository type.
            builder.RegisterType<AttachmentsDuplicationQueueRepository>().AsSelf();
            // Resolvable only as IAttachmentsDuplicationService, not by its concrete type.
            builder.RegisterType<AttachmentsDuplicationService>().As<IAttachmentsDuplicationService>();
        }
    }
}
