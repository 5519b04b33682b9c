/*
 * For every entity type already in the EF model whose CLR type implements IEventsBasedView, this
 * generates a companion changelog CLR type with MaterializedViewChangelogTypeBuilder and registers
 * it as another entity. That entity copies the source primary key plus CommandId. It also copies
 * each non-ignored property with its column name, provider type and value converter. It is then
 * mapped to the table the naming convention returns for the source entity. Run this after the view
 * entities are configured, because only entity types present at the start of the loop are scanned.
 */
namespace TaskManager.Infrastructure.EF
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.ReadModel;
    using Commands.ViewsChangelog;
    using EventSourcing;
    using Microsoft.EntityFrameworkCore;

    public static class MaterializedViewsChangelogEntitiesConfigurationBuilder
    {
        public static void BuildEntitiesConfiguration(ModelBuilder modelBuilder, ITableNameConvention tableNameConvention)
        {
            var changelogBuilder = new MaterializedViewChangelogTypeBuilder();

            // The loop walks a snapshot because modelBuilder.Entity adds entity types to the model
            // inside it. The changelog types added here are therefore never visited themselves.
            foreach (var entity in modelBuilder.Model.GetEntityTypes().ToList()) //stable list for making changes, ToList removes
                //"Collection was changed", have noticed in finalizers when moved to netstandard2.0
            {
                // Entity types that are not event-based views get no changelog entity.
                if (!typeof(IEventsBasedView).IsAssignableFrom(entity.ClrType))
                {
                    continue;
                }

                // generate type for changes entity
                var changelogViewType = changelogBuilder.Build(entity.ClrType);

                // configure entity
                var changelogEntityConfig = modelBuilder.Entity(changelogViewType);

                // configure keys
                var primaryKey = entity.FindPrimaryKey();
                // The changelog key is CommandId plus the source key, so one view row can have one
                // changelog row per command. For example, source key {Id} gives changelog key
                // {CommandId, Id}.
                var changelogKeys = new HashSet<string>();
                // If the source entity has no primary key, no key is configured for the changelog
                // entity here.
                if (primaryKey != null)
                {
                    // Because this is a set, a source key that already contains CommandId does not
                    // produce a duplicate key column.
                    changelogKeys.Add(nameof(IDomainEventWithMetadata.CommandId));
                    foreach (var key in (primaryKey.Properties).Select(x => x.Name).ToArray())
                    {
                        changelogKeys.Add(key);
                    }

                    changelogEntityConfig.HasKey(changelogKeys.ToArray());
                }

                // configure properties
                foreach (var property in entity.GetProperties())
                {
                    // Ignored source members are not carried over, so the changelog gets no column
                    // for them.
                    if (entity.IsIgnored(property.Name))
                    {
                        continue;
                    }

                    // The column name is copied from the source, so changelog columns line up name
                    // for name with the view table.
                    var propertyConfiguration = changelogEntityConfig.Property(property.Name)
                                                                     .HasColumnName(property.GetColumnName());
                    // When a provider type and a value converter both exist, both are applied, in
                    // this order.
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

                    // Key columns are made non-nullable. This loop only visits source properties,
                    // so CommandId is marked here only if the source entity has a property of that
                    // name.
                    if (changelogKeys.Contains(property.Name))
                    {
                        propertyConfiguration.IsRequired();
                    }
                }

                // configure table
                var changelogTableFullName = tableNameConvention.GetChangelogTableName(entity);
                // The schema is taken from the convention too, so the changelog table may sit in a
                // different schema than the view.
                changelogEntityConfig.ToTable(changelogTableFullName.TableName, changelogTableFullName.Schema);
            }
        }
    }
}
