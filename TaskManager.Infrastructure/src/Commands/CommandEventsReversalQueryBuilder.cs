/*
 * Assembles, once per process, the SQL script that reverses events written by commands, and leaves
 * dialect-specific pieces to subclasses. The base class fixes the order of statements: create the
 * affected-streams temp table, record each affected stream with its lowest unmutated version,
 * delete the command events, update the affected streams, delete affected streams at Version 0,
 * then select the affected streams. Build caches the text in a static field on first use. It then
 * hands the text and the commands to the subclass's BuildQuery, which produces the executable
 * query.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using System.Collections.Generic;
using System.Text;

namespace TaskManager.Infrastructure.Commands
{
  public abstract class CommandEventsReversalQueryBuilder : IBuildCommandEventsReversalQuery
  {
    protected abstract string IsNullFunctionName { get; }
    protected abstract string AffectedStreamsTableName { get; }
    protected abstract string CommandsTableName { get; }
    protected abstract string EventsTableName { get; }
    protected abstract string StreamTableName { get; }

    /// <summary>
    /// Filled from the mappers by the first constructor call only, and later instances reuse it.
    /// Dictionary.Add throws if two mappers share a StreamName.
    /// </summary>
    protected static IDictionary<string, System.Type> StreamTypes;
    private static string Query;

    protected CommandEventsReversalQueryBuilder(IEnumerable<IMapEventStream> mappers)
    {
      if (StreamTypes == null)
      {
        StreamTypes = new Dictionary<string, System.Type>();

        foreach (var mapper in mappers)
        {
          StreamTypes.Add(mapper.StreamName, mapper.StreamType);
        }
      }
    }

    public ICommandsEventsReversalQuery Build(IEnumerable<ICommand> commands)
    {
      // The text depends only on the abstract names and not on the commands, so it is built on the
      // first call and reused. Command data reaches the query only through BuildQuery.
      if (Query == null)
        BuildQueryText();

      return BuildQuery(Query, commands);
    }

    protected abstract ICommandsEventsReversalQuery BuildQuery(string query, IEnumerable<ICommand> commands);

    private void BuildQueryText()
    {
      var stringBuilder = new StringBuilder();

      BuildAffectedStreamTempTable(stringBuilder);

      stringBuilder.AppendLine();
      BuildCalculateAffectedStream(stringBuilder);

      stringBuilder.AppendLine();
      stringBuilder.AppendLine();

      BuildDeleteCommandEvents(stringBuilder);

      stringBuilder.AppendLine();

      BuildUpdateAffectedStreams(stringBuilder);

      stringBuilder.AppendLine();

      BuildDeleteAffectedEmptyStreams(stringBuilder);

      stringBuilder.AppendLine();

      BuildSelectAffectedStreams(stringBuilder);

      Query = stringBuilder.ToString();
    }

    protected abstract void BuildAffectedStreamTempTable(StringBuilder stringBuilder);

    /// <summary>
    /// Inserts one row per stream that has events of the current user, taking the smallest
    /// StreamUnmutatedVersion through the dialect's null function. For example, events with
    /// versions 4 and 2 give 2, and a stream whose versions are all null gives 0.
    /// </summary>
    private void BuildCalculateAffectedStream(StringBuilder stringBuilder)
    {
      stringBuilder.Append("INSERT INTO ");
      stringBuilder.Append(AffectedStreamsTableName);
      stringBuilder.AppendLine("(StreamName, StreamId, UnmutatedVersion)");
      stringBuilder.Append("SELECT es.StreamName, es.StreamId, ");
      stringBuilder.Append(IsNullFunctionName);
      stringBuilder.AppendLine("(MIN(e.StreamUnmutatedVersion), 0) as UnmutatedVersion");

      stringBuilder.Append("FROM ");
      stringBuilder.Append(EventsTableName);
      stringBuilder.AppendLine(" e");
      stringBuilder.Append("  JOIN ");
      stringBuilder.Append(StreamTableName);
      stringBuilder.AppendLine("  es ON es.StreamId = e.StreamId AND es.OwnerUserId = e.OwnerUserId");
      stringBuilder.Append("  JOIN ");
      stringBuilder.Append(CommandsTableName);
      stringBuilder.AppendLine("  c ON e.CommandId = c.Id");

      stringBuilder.AppendLine("WHERE ");
      AppendScopeFilter(stringBuilder, "e");
      stringBuilder.AppendLine();
      stringBuilder.Append("GROUP BY ");
      stringBuilder.Append("es.StreamName, es.StreamId;");
    }

    protected static void AppendScopeFilter(StringBuilder stringBuilder, string table)
    {
      if(!string.IsNullOrEmpty(table))
      {
        stringBuilder.Append(table);
        stringBuilder.Append(".");
      }
      stringBuilder.Append("OwnerUserId = @userId");
    }

    protected abstract void BuildDeleteCommandEvents(StringBuilder stringBuilder);

    protected abstract void BuildUpdateAffectedStreams(StringBuilder stringBuilder);

    /// <summary>
    /// As the final statement, its rows are what the script returns: the name and id of every
    /// affected stream.
    /// </summary>
    private void BuildSelectAffectedStreams(StringBuilder stringBuilder)
    {
      stringBuilder.AppendLine("SELECT StreamName, StreamId");
      stringBuilder.Append("FROM ");
      stringBuilder.AppendLine(AffectedStreamsTableName);
    }

    /// <summary>
    /// Runs after the update step, so it removes the affected streams of this user whose Version is
    /// 0 once that update has run.
    /// </summary>
    private void BuildDeleteAffectedEmptyStreams(StringBuilder stringBuilder)
    {
      stringBuilder.AppendLine("DELETE");
      stringBuilder.Append("FROM ");
      stringBuilder.AppendLine(StreamTableName);

      stringBuilder.AppendLine("WHERE");

      stringBuilder.AppendLine("  StreamId IN (");
      stringBuilder.AppendLine("    SELECT StreamId");
      stringBuilder.Append("    FROM ");
      stringBuilder.AppendLine(AffectedStreamsTableName);
      stringBuilder.AppendLine("  )");

      stringBuilder.Append("  AND ");
      AppendScopeFilter(stringBuilder, null);
      stringBuilder.AppendLine();

      stringBuilder.AppendLine("  AND Version = 0;");
    }
  }
}
