/*
 * Registers the full-text search pieces with Autofac: the index directory factory, the generic
 * searcher and document enumerator, the issue and contact indexers and their per-user-profile
 * factories, and the scanned document transformers, index builders, query parsers and filter
 * builders. Lifetimes differ by role. Transformers, index builders, the profile-bound indexer
 * factories and the indexing service are one per container; the rest are one per lifetime scope.
 */
using Autofac;
using TaskManager.Infrastructure.Fulltext;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.Infrastructure.Fulltext.Indexation;
using TaskManager.Infrastructure.Fulltext.Indexation.Contacts;
using TaskManager.Infrastructure.Fulltext.Indexation.Issues;
using TaskManager.Infrastructure.Fulltext.Search;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class FulltextModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<IndexDirectoryFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

		// Open generic registration: a closed searcher is built on demand for each pair of type
		// arguments, and it is exposed as its interfaces and as itself so callers can ask for the
		// concrete type.
		builder.RegisterGeneric(typeof(FulltextSearcher<,>))
			.AsImplementedInterfaces()
			.AsSelf()
			.InstancePerLifetimeScope();

		builder.RegisterType<IssuesFulltextIndexer>().AsImplementedInterfaces().InstancePerLifetimeScope();
		builder.RegisterType<ContactsFulltextIndexer>().AsImplementedInterfaces().InstancePerLifetimeScope();
		builder.RegisterGeneric(typeof(DocumentWritersFactory<>))
			.AsImplementedInterfaces()
			.InstancePerLifetimeScope();

		builder.RegisterType<IssuesFulltextIndexer>().AsImplementedInterfaces().InstancePerLifetimeScope();
		builder.RegisterType<UserProfileIssuesFulltextIndexerFactory>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<UserProfileContactsFulltextIndexerFactory>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterGeneric(typeof(IndexDocumentsEnumerator<>)).AsImplementedInterfaces().AsSelf().InstancePerLifetimeScope();
		// The scan takes public types that implement the non-generic ITransformDocument marker and
		// registers each one under every closed ITransformDocument<T> it implements. A type that
		// closes the interface for two document types serves both.
		builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
			.PublicOnly()
			.Where(x => x.IsAssignableTo<ITransformDocument>())
			.AsClosedTypesOf(typeof(ITransformDocument<>))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
			.PublicOnly()
			.Where(x => x.IsAssignableTo<IBuildIndexes>())
			.AsClosedTypesOf(typeof(IBuildIndexes<>))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
			.PublicOnly()
			.Where(x => x.IsAssignableTo<IParseFullTextQuery>())
			.AsClosedTypesOf(typeof(IParseFullTextQuery<>))
			.AsSelf()
			.AsImplementedInterfaces()
			.InstancePerLifetimeScope();

		// This is the fallback filter builder for any T; the scan below adds the specific
		// builders.
		builder.RegisterGeneric(typeof(DefaultFilterBuilder<>))
			.As(typeof(IBuildFilter<>))
			.AsSelf()
			.InstancePerLifetimeScope();

		builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
			.PublicOnly()
			.Where(x => x.IsAssignableTo<IBuildFilter>() && x.Name != typeof(DefaultFilterBuilder<>).Name)
			.AsClosedTypesOf(typeof(IBuildFilter<>))
			.AsSelf()
			.AsImplementedInterfaces()
			.InstancePerLifetimeScope();

		builder.RegisterType<FulltextIndexingService>().AsSelf().SingleInstance();
	}
}
