/*
 * Reads and stages changes to view snapshots in the materialized views context. A lookup resolves
 * the emitted snapshot type for the changelog entry and queries that type's set. It filters with
 * the key predicate text and values from the predicate builder, then returns the first match or
 * null. Add, Update and Delete only stage changes on the context. Nothing here calls SaveChanges.
 */
using System.Linq.Dynamic.Core;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class MaterializedViewsSnapshotsRepository : IMaterializedViewsSnapshotsRepository
    {
        private static readonly ParsingConfig ParsingConfig = new()
        {
            UseParameterizedNamesInDynamicQuery = true
        };

        private readonly IMaterializedViewsContext _viewsContext;
        private readonly IBuildMaterializedViewSnapshotType _snapshotTypeBuilder;
        private readonly IBuildSnapshotForChangelogPredicate _snapshotForChangelogPredicateBuilder;


        public MaterializedViewsSnapshotsRepository(
            IMaterializedViewsContext viewsContext,
            IBuildSnapshotForChangelogPredicate snapshotForChangelogPredicateBuilder,
            IBuildMaterializedViewSnapshotType snapshotTypeBuilder)
        {
            _viewsContext = viewsContext;
            _snapshotForChangelogPredicateBuilder = snapshotForChangelogPredicateBuilder;
            _snapshotTypeBuilder = snapshotTypeBuilder;
        }


        public IViewSnapshot? GetSnapshotForChangelogEntry(IViewChangelogEntry changelogEntry)
        {
            var snapshotType = _snapshotTypeBuilder.BuildForChangelogType(changelogEntry.GetType());
            // Queries by runtime type, because the snapshot class is emitted at runtime and has no
            // compile-time DbSet.
            var query = _viewsContext.Query(snapshotType);

            var predicate = _snapshotForChangelogPredicateBuilder.Build(changelogEntry);

            return query
                .Where(ParsingConfig, predicate.QueryText, predicate.Parameters)
                .Cast<IViewSnapshot>()
                .FirstOrDefault();
        }


        public void Add(IViewSnapshot snapshot)
        {
            _viewsContext.Add(snapshot);
        }

        public void Update(IViewSnapshot snapshot)
        {
            _viewsContext.Update(snapshot);
        }

        public void Delete(IViewSnapshot snapshot)
        {
            _viewsContext.Remove(snapshot);
        }
    }
}
