/*
 * Snapshots a view by creating an instance of its emitted changelog type and copying the view's
 * properties into it. The copying uses a cloning service cached per view type in a static
 * dictionary.
 */
using System.Collections.Concurrent;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public class MaterializedViewsChangelogEntryBuilder : IBuildMaterializedViewsChangelogEntry
{
    private readonly IBuildMaterializedViewChangelogType _changelogTypeBuilder;
    private static ConcurrentDictionary<Type, ICloneProperties> PropertiesCloningServices = new();

    public MaterializedViewsChangelogEntryBuilder(IBuildMaterializedViewChangelogType changelogTypeBuilder)
    {
        _changelogTypeBuilder = changelogTypeBuilder;
    }

    public IViewChangelogEntry BuildLogEntry(IEventsBasedView view)
    {
        var viewType = view.GetType();
        var changelogType = _changelogTypeBuilder.Build(view.GetType());
        // The emitted type defines a public parameterless constructor, which
        // Activator.CreateInstance needs.
        var snapshot = (IViewChangelogEntry)Activator.CreateInstance(changelogType);

        // If two threads miss together, each builds a service. TryAdd keeps the first one, and the
        // other is used for this call only.
        if (!PropertiesCloningServices.TryGetValue(viewType, out var propertyCloneService))
        {
            propertyCloneService = new PropertiesCloneService(viewType, changelogType);
            PropertiesCloningServices.TryAdd(viewType, propertyCloneService);
        }

        propertyCloneService.CloneProperties(view, snapshot);

        return snapshot;
    }
}
