/*
 * This mirrors the changelog configuration, but generates snapshot CLR types with
 * MaterializedViewSnapshotTypeBuilder, which is given a changelog type builder of its own. Each
 * event-based view in the model gets a snapshot entity keyed by exactly the source primary key,
 * with no CommandId. Each non-ignored property is copied with its column name, provider type and
 * value converter. The table name comes from the convention's GetChangelogTableName for the source
 * entity.
 */
namespace TaskManager.Infrastructure.EF
{
    using System.Linq;
    using Common.ReadModel;
    using Infrastructure.Views.Snapshots;
    using Commands.ViewsChangelog;
    using Microsoft.EntityFrameworkCore;

    public static class MaterializedViewsSnapshotEntitiesConfigurationBuilder
    {
        public static void BuildEntitiesConfiguration(ModelBuilder modelBuilder, ITableNameConvention tableNameConvention)
        {
            var snapshotBuilder = new MaterializedViewSnapshotTypeBuilder(new MaterializedViewChangelogTypeBuilder());

            // The snapshot list keeps the enumeration valid while modelBuilder.Entity adds the
            // snapshot entity types. Those new types are not visited in this pass.
            foreach (var entity in modelBuilder.Model.GetEntityTypes().ToList()) //stable list for making changes, ToList removes
                //"Collection was changed", have noticed in finalizers when moved to netstandard2.0
            {
                // A new set per entity keeps one view's key names from leaking into the next
                // view's key.
                var keys = new System.Collections.Generic.HashSet<string>();

                if (!typeof(IEventsBasedView).IsAssignableFrom(entity.ClrType))
                {
                    continue;
                }

                // generate type for changes entity
                var snapshotViewType = snapshotBuilder.Build(entity.ClrType);

                // configure entity
                var snapshotEntityConfig = modelBuilder.Entity(snapshotViewType);

                // configure keys
                var primaryKey = entity.FindPrimaryKey();
                // The snapshot key equals the source key, e.g. {Id} stays {Id}. A source without a
                // primary key leaves the snapshot without a key from here.
                if (primaryKey != null)
                {
                    foreach (var key in (primaryKey.Properties).Select(x => x.Name).ToArray())
                    {
                        keys.Add(key);
                    }

                    snapshotEntityConfig.HasKey(keys.ToArray());
                }

                // configure properties
                foreach (var property in entity.GetProperties())
                {
                    if (entity.IsIgnored(property.Name))
                    {
                        continue;
                    }

                    // Columns keep the source column names, so snapshot rows have the same shape
                    // as view rows.
                    var propertyConfiguration = snapshotEntityConfig.Property(property.Name)
                                                                    .HasColumnName(property.GetColumnName());
                    var providerType = property.GetProviderClrType();
                    if (providerType != null)
                    {
                        propertyConfiguration.HasConversion(providerType);
                    }

                    var converter = property.GetValueConverter();
                    if (converter != null)
                    {
                        propertyConfiguration.HasConversion(converter);
                    }

                    // Only source key columns are forced non-nullable. The other columns keep
                    // whatever nullability the snapshot type's own properties give them.
                    if (keys.Contains(property.Name))
                    {
                        propertyConfiguration.IsRequired();
                    }
                }

                // configure table
                var snapshotTableFullName = tableNameConvention.GetChangelogTableName(entity);
                snapshotEntityConfig.ToTable(snapshotTableFullName.TableName, snapshotTableFullName.Schema);
            }
        }
    }
}
