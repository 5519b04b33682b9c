/*
 * Gives the shared changelog snapshot predicate builder the EF model of the injected
 * MaterializedViewsContext; it adds no behaviour of its own.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Infrastructure.Views.Snapshots;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    public class SnapshotForChangelogPredicateBuilder : BaseSnapshotForChangelogPredicateBuilder
    {
        public SnapshotForChangelogPredicateBuilder(MaterializedViewsContext context)
            : base(context.Model)
        {
        }
    }
}
