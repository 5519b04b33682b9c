/*
 * Pairs a Dynamic LINQ where-clause with its positional values. Parameters[i] fills placeholder @i
 * in QueryText.
 */
using Microsoft.EntityFrameworkCore.Metadata;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class SnapshotPredicate
    {
        public SnapshotPredicate(string queryText, object[] parameters)
        {
            Parameters = parameters;
            QueryText = queryText;
        }

        public object[] Parameters { get; }
        public string QueryText { get; }

    }
}
