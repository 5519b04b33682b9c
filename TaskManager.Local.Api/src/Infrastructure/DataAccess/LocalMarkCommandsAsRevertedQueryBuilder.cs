/*
 * Reverts the execution of a batch of queued commands for the current user by clearing their
 * ExecutedAt stamp, inside a transaction the caller supplies. The builder passes the user id from
 * the profile, as a string, together with the SQL texts and commands to a private query object.
 * Execute rebuilds a temp table of ids, inserts one row per command, then runs a single UPDATE
 * joined against it. It throws when the changed-row count differs from the command count.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using TaskManager.Application;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalMarkCommandsAsRevertedQueryBuilder : IMarkCommandsAsRevertedQueryBuilder
{
    /// <summary>
    /// Dropping the table first clears ids left by a previous call on this connection. A duplicate
    /// command id violates the primary key on insert.
    /// </summary>
    private static string TempTableDeclarationText =
        """
        DROP TABLE IF EXISTS reverted_commands;
        CREATE TEMP TABLE reverted_commands (
            Id BIGINT PRIMARY KEY
        );
        """;

    private static string FillTempTableText =
        """
        INSERT INTO reverted_commands
        VALUES(@CommandId);
        """;

    /// <summary>
    /// Only rows that are executed but neither removed nor committed, and that belong to this user,
    /// are reset. A command that is not yet executed is therefore not counted.
    /// </summary>
    private static string QueryText =
        // language=SQLite
        """
        UPDATE commands_queue
        SET ExecutedAt = NULL
        WHERE EXISTS(
                SELECT 1
                FROM reverted_commands rc
                WHERE rc.Id = commands_queue.Id
            )
          AND ExecutedAt IS NOT NULL
          AND RemovedAt IS NULL
          AND CommittedAt IS NULL
          AND UserId = @userId;
        """;

    private readonly UserProfile _userProfile;

    public LocalMarkCommandsAsRevertedQueryBuilder(UserProfile userProfile)
    {
        _userProfile = userProfile;
    }

    public IMarkCommandsAsRevertedQuery Build(IEnumerable<ICommand> commands)
    {
        return new MarkCommandsAsRevertedQuery(TempTableDeclarationText, FillTempTableText, QueryText, (string)_userProfile.UserId, commands);
    }

    private class MarkCommandsAsRevertedQuery : IMarkCommandsAsRevertedQuery
    {
        private readonly string _fillTempTable;
        private readonly string _tempTableDeclaration;
        private readonly IEnumerable<ICommand> _commands;
        private readonly string _queryText;
        private readonly string _userId;

        public MarkCommandsAsRevertedQuery(string tempTableDeclaration,
                                           string fillTempTable,
                                           string queryText,
                                           string userId,
                                           IEnumerable<ICommand> commands)
        {
            _tempTableDeclaration = tempTableDeclaration;
            _fillTempTable = fillTempTable;
            _commands = commands;
            _queryText = queryText;
            _userId = userId;
        }

        public void Execute(IDbConnection db, IDbTransaction transaction)
        {
            if (!_commands.Any())
            {
                return;
            }

            db.Execute(_tempTableDeclaration, transaction: transaction);
            // Dapper executes the insert once for each element, binding CommandId to the
            // @CommandId placeholder.
            db.Execute(_fillTempTable, _commands.Select(x => new
            {
                CommandId = x.CommandId
            }).ToList(), transaction);

            var updatedCount = db.Execute(_queryText, new
            {
                userId = _userId
            }, transaction);
            // Example: reverting four commands, one of which was never executed, changes three
            // rows and throws "Reverted 3 commands when expected 4".
            if (updatedCount != _commands.Count())
            {
                throw new System.InvalidOperationException($"Reverted {updatedCount} commands when expected {_commands.Count()}");
            }
        }
    }
}
