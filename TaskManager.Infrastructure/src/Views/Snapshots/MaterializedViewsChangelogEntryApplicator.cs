/*
 * Copies values from a changelog entry onto a view snapshot, using an ICloneProperties chosen by
 * the entry's runtime type.
 */
using System.Collections.Concurrent;
using TaskManager.Extensions;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class MaterializedViewsChangelogEntryApplicator : IApplyChangelogEntryToViewSnapshot
    {
        private readonly IBuildMaterializedViewChangelogType _changelogTypeBuilder;
        /// <summary>
        /// Static lookup from changelog type to its cloning service, shared by every instance of
        /// the applicator.
        /// </summary>
        private static ConcurrentDictionary<Type, ICloneProperties> PropertiesCloningServices = new();


        public MaterializedViewsChangelogEntryApplicator(
            IBuildMaterializedViewChangelogType changelogTypeBuilder)
        {
            _changelogTypeBuilder = changelogTypeBuilder;
        }


        public void ApplyEntry(IViewSnapshot viewSnapshot, IViewChangelogEntry changelogEntry)
        {
            var changelogType = changelogEntry.GetType();
            var snapshotType = viewSnapshot.GetType();

            if (!PropertiesCloningServices.TryGetValue(changelogType, out var propertiesCloningService))
                propertiesCloningService = new PropertiesCloneService(changelogType, snapshotType);

            propertiesCloningService.CloneProperties(changelogEntry, viewSnapshot);
        }
    }
}
