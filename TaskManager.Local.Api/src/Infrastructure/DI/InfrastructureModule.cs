/*
 * Wires the local API's general infrastructure into Autofac: attachments and thumbnails, text
 * folding, user local time, the HTTP proxy, log collection, id generators and background
 * dispatchers. Most are explicit registrations, plus one scan based on type names. A private
 * log-package naming service ties each name it generates to the current user profile's id.
 */
using Autofac;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Common.Date;
using TaskManager.Common.Extensions.DateTime;
using TaskManager.Common.Text;
using TaskManager.Domain.Collaborators;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Attachments;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Collaborators;
using TaskManager.Infrastructure.Contexts;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.Infrastructure.Performance.Listeners;
using TaskManager.Infrastructure.Permissions;
using TaskManager.Infrastructure.Users;
using TaskManager.Local.Api.Infrastructure.Attachments;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.Local.Api.Infrastructure.Networking;
using TaskManager.LogsCollector;
using Module = Autofac.Module;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class InfrastructureModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		// No lifetime is given, so Autofac's default applies and each resolution builds a new
		// instance.
		builder.RegisterType<SingleInstanceLock>().AsSelf();

		builder.RegisterType<CollaboratorAliasBuilder>().As<IBuildCollaboratorAlias>().InstancePerLifetimeScope();
		builder.RegisterType<AttachmentsService>().As<IAttachmentsService>().InstancePerLifetimeScope();
		builder.RegisterType<ThumbnailGeneratorService>().As<IThumbnailGeneratorService>().InstancePerLifetimeScope();
		builder.RegisterType<FileStorageUploadService>().AsImplementedInterfaces().InstancePerLifetimeScope();
		builder.RegisterType<ThumbnailAllowedSizesService>().As<IProvideAllowedThumbnailSize>().InstancePerLifetimeScope();

		builder.RegisterType<AttachmentThumbnailUrlGenerator>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<IssueRecordingUrlGenerator>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<LocalFilesystemAttachmentsProxy>().AsImplementedInterfaces().InstancePerLifetimeScope();

		builder
			.RegisterType<ASCIIFoldingService>()
			.As<IAsciiFolding>()
			.SingleInstance();

		builder
			.RegisterType<UserLocalTimeService>()
			.As<IHandleUserLocalTime>()
			.SingleInstance();

		builder.RegisterType<ContextColorPresetsMapperService>().AsImplementedInterfaces().SingleInstance();

		builder
			.RegisterType<SystemWebHttpProxy>()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterType<AttachmentUploadInitializer>().AsImplementedInterfaces().InstancePerLifetimeScope();
		builder.RegisterType<AttachmentRemovalService>().AsImplementedInterfaces().InstancePerDependency();

		builder.RegisterModule<LogsCollectorAutofacModule>();
		// This is registered after the log collector module, so under Autofac's rule that the last
		// registration wins, this generator is the default for its interfaces.
		builder.RegisterType<UserPrefixedLogShipmentPackageUniqueNameGenerator>().AsImplementedInterfaces().InstancePerLifetimeScope();

		// Convention scan: each public concrete class whose name ends in "IdGenerator" is
		// registered under all its interfaces, one per scope. A class renamed away from that
		// suffix is silently left out.
		builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
			.PublicOnly()
			.Where(x => x.IsClass && !x.IsAbstract)
			.Where(x => x.Name.EndsWith("IdGenerator"))
			.AsImplementedInterfaces()
			.InstancePerLifetimeScope();

		builder.RegisterType<UserCollaboratorsIdMigrationMapBuilder>().AsImplementedInterfaces().InstancePerDependency();
		builder.RegisterType<StringShortenerService>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<UserRolesRepository>().AsImplementedInterfaces().InstancePerDependency();
		builder.RegisterType<UserDeviceInfoDispatcher>().AsImplementedInterfaces().WithBackgroundWorkerServices().InstancePerDependency();
		// The default lifetime applies here too, so each resolution gives a new dispatcher.
		builder.RegisterType<BackgroundOperationCommandsDispatcher>().AsImplementedInterfaces();
	}

	/// <summary>
	/// Builds log shipment package names as "&lt;userId&gt;_&lt;session&gt;", taking the user id
	/// from the UserProfile that the container injects for the current scope.
	/// </summary>
	private class UserPrefixedLogShipmentPackageUniqueNameGenerator : IGenerateLogShipmentPackageUniqueName
	{
		private readonly UserProfile _profile;

		public UserPrefixedLogShipmentPackageUniqueNameGenerator(UserProfile profile)
		{
			_profile = profile;
		}

		/// <summary>
		/// The parameterless form always falls back to the time-based session part.
		/// </summary>
		public string Generate() => Generate(null);

		public string Generate(string? sessionId)
		{
			var session = sessionId;
			if (string.IsNullOrEmpty(session))
			{
				// The fallback is whole Unix seconds written in lowercase hex. For example, 255999
				// ms becomes 255, then "ff", so the name ends in "_ff".
				session = (DateTime.UtcNow.ToUnixTimestampInMilliseconds() / 1000).ToString("X").ToLowerInvariant();
			}
			return $"{_profile.UserId}_{session}";
		}
	}
}
