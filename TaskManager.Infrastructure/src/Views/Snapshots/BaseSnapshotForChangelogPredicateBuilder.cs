/*
 * Builds a Dynamic LINQ where-clause that finds the snapshot row matching a changelog entry by
 * primary key. The key is read from the EF Core model for the entry's CLR type, with the CommandId
 * column dropped. For a key (UserId, TaskId, CommandId) the text is "UserId = @0 AND TaskId = @1",
 * and the values are that entry's UserId and TaskId, in the same order. Key lists and query texts
 * are cached per changelog type in static dictionaries, shared by every instance and subclass.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Extensions;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public abstract class BaseSnapshotForChangelogPredicateBuilder : IBuildSnapshotForChangelogPredicate
    {
        private readonly IModel _model;
        /// <summary>
        /// Static, so cached entries live for the whole process and are keyed by CLR type alone.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string> QueryTexts = new();
        private static readonly ConcurrentDictionary<Type, IReadOnlyList<IProperty>> KeyProperties = new();


        protected BaseSnapshotForChangelogPredicateBuilder(IModel model)
        {
            _model = model;
        }


        public SnapshotPredicate Build(IViewChangelogEntry changelogEntry)
        {
            var queryText = GetQueryText(changelogEntry);

            var values = ExtractParametersValues(changelogEntry);

            return new SnapshotPredicate(queryText, values);
        }

        private object[] ExtractParametersValues(IViewChangelogEntry changelogEntry)
        {
            var changelogType = changelogEntry.GetType();

            var primaryKeyProperties = GetPrimaryKeyProperties(_model, changelogType);

            var values = new object[primaryKeyProperties.Count];
            
            for (var i = 0; i < primaryKeyProperties.Count; i++)
                values[i] = primaryKeyProperties[i].PropertyInfo!.GetValue(changelogEntry)!;

            return values;
        }

        private string GetQueryText(IViewChangelogEntry changelogEntry)
        {
            var changelogType = changelogEntry.GetType();

            if (!QueryTexts.TryGetValue(changelogType, out var queryText))
            {
                queryText = BuildQueryText(changelogType);
                // If two threads build the same text at once, TryAdd keeps the first one. Both
                // texts are identical, so either result is correct.
                QueryTexts.TryAdd(changelogType, queryText);
            }

            return queryText;
        }

        private string BuildQueryText(Type changelogType)
        {
            var properties = GetPrimaryKeyProperties(_model, changelogType);

            return string.Join(
                " AND ",
                properties.Select(
                    (x, i) => $"{x.Name} = @{i}"));
        }

        private static IReadOnlyList<IProperty> GetPrimaryKeyProperties(IModel model, Type clrEntityType)
        {
            if (!KeyProperties.TryGetValue(clrEntityType, out var properties))
            {
                properties = model.FindEntityType(clrEntityType)!
                    .FindPrimaryKey()!.Properties!
                    .Where(x => x.Name != nameof(IViewChangelogEntry.CommandId))
                    .ToList()
                    .AsReadOnly();

                KeyProperties.TryAdd(clrEntityType, properties);
            }

            return properties;
        }
    }
}
