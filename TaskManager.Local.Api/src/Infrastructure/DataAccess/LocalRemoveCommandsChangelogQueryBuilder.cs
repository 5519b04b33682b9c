/*
 * Deletes the materialized changelog rows written by given commands. For each entity type the
 * builder produces a DELETE filtered by @commandId. The query object receives the assembled text
 * and runs it once per command inside the caller's transaction, binding that command's id. It also
 * exposes the text through GetSqlText.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Sql;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalRemoveCommandsChangelogQueryBuilder : RemoveCommandsChangelogQueryBuilder
{
    public LocalRemoveCommandsChangelogQueryBuilder(MaterializedViewsContext context)
        : base(context.Model)
    {
    }

    protected override IRemoveCommandsChangelogQuery BuildQuery(string queryText, IEnumerable<ICommand> commands)
    {
        return new LocalRemoveCommandsChangelogQuery(queryText, commands);
    }

    private class LocalRemoveCommandsChangelogQuery : IRemoveCommandsChangelogQuery, IProvideSqlText
    {
        private readonly string _queryText;
        private readonly IEnumerable<ICommand> _commands;

        public LocalRemoveCommandsChangelogQuery(string queryText, IEnumerable<ICommand> commands)
        {
            _queryText = queryText;
            _commands = commands;
        }

        public void Execute(IDbConnection db, IDbTransaction transaction)
        {
            if (!_commands.Any())
            {
                return;
            }

            // Each command needs its own round trip, and every statement in _queryText sees the
            // same commandId value.
            foreach (var command in _commands)
            {
                // The property name commandId must match the @commandId placeholder emitted below,
                // or Dapper cannot bind it.
                db.Execute(_queryText, new
                {
                    commandId = command.CommandId
                }, transaction);
            }
        }

        public string GetSqlText()
        {
            return _queryText;
        }
    }

    protected override string BuildChangelogTypeTableResetCommand(IEntityType entityType)
    {
        var schema = entityType.GetSchema();
        var tableName = entityType.GetTableName();
        // Example: an empty schema and table "z" yield "DELETE FROM z WHERE CommandId =
        // @commandId;".
        var fullName = string.IsNullOrEmpty(schema)
                           ? tableName
                           : string.Concat(schema, ".", tableName);
        return $"DELETE FROM {fullName} WHERE CommandId = @commandId;";
    }
}
