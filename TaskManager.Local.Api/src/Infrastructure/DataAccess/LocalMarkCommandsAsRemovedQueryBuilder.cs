/*
 * Marks a batch of queued commands as removed for the current user, inside a transaction the
 * caller supplies. The builder takes the user id from the injected profile and passes it, the
 * three SQL texts and the commands to a private query object. Execute recreates a temp table of
 * command ids, fills it, and runs one UPDATE joined against it. It throws if the number of changed
 * rows differs from the number of commands.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalMarkCommandsAsRemovedQueryBuilder : IMarkCommandsAsRemovedQueryBuilder
{
    /// <summary>
    /// Dropping the table first keeps ids from an earlier call on the same connection out of the
    /// join. The primary key makes a repeated command id fail the insert.
    /// </summary>
    private static string TempTableDeclarationText =
        """
        DROP TABLE IF EXISTS removed_commands;
        CREATE TEMP TABLE removed_commands (
            Id BIGINT PRIMARY KEY
        );
        """;

    private static string FillTempTableText =
        """
        INSERT INTO removed_commands
        VALUES(@CommandId);
        """;

    /// <summary>
    /// Only this user's pending rows are stamped. A command that is already executed, removed or
    /// committed is left unchanged, and so is one owned by another user; either case lowers the
    /// count checked in Execute.
    /// </summary>
    private static string QueryText =
        // language=SQLite
        """
        UPDATE commands_queue
        SET RemovedAt = @now
        WHERE EXISTS(
                SELECT 1
                FROM removed_commands rc
                WHERE rc.Id = commands_queue.Id
            )
          AND ExecutedAt IS NULL
          AND RemovedAt IS NULL
          AND CommittedAt IS NULL
          AND UserId = @userId;
        """;

    private readonly UserProfile _userProfile;

    public LocalMarkCommandsAsRemovedQueryBuilder(UserProfile userProfile)
    {
        _userProfile = userProfile;
    }

    public IMarkCommandsAsRemovedQuery Build(IEnumerable<ICommand> commands)
    {
        return new MarkCommandsAsRemovedQuery(TempTableDeclarationText, FillTempTableText, QueryText, _userProfile.UserId, commands);
    }

    private class MarkCommandsAsRemovedQuery : IMarkCommandsAsRemovedQuery
    {
        private readonly Id<User> _userId;
        private readonly string _fillTempTable;
        private readonly string _tempTableDeclaration;
        private readonly IEnumerable<ICommand> _commands;
        private readonly string _queryText;

        public MarkCommandsAsRemovedQuery(string tempTableDeclaration,
                                          string fillTempTable,
                                          string queryText,
                                          Id<User> userId,
                                          IEnumerable<ICommand> commands)
        {
            _tempTableDeclaration = tempTableDeclaration;
            _fillTempTable = fillTempTable;
            _queryText = queryText;
            _userId = userId;
            _commands = commands;
        }

        public void Execute(IDbConnection db, IDbTransaction transaction)
        {
            if (!_commands.Any())
            {
                return;
            }

            db.Execute(_tempTableDeclaration, transaction: transaction);
            // Dapper runs the insert once for each list element.
            db.Execute(_fillTempTable, _commands.Select(x => new {CommandId = x.CommandId}).ToList(), transaction);

            var updatedCount = db.Execute(_queryText, new
            {
                userId = _userId,
                now = ApplicationTime.UtcNow,
            }, transaction);
            // Example: if one of three commands is already executed, two rows change and this
            // throws "Removed 2 commands when expected 3". _commands is enumerated several times
            // here, so it must yield the same items each time.
            if (updatedCount != _commands.Count())
            {
                throw new System.InvalidOperationException($"Removed {updatedCount} commands when expected {_commands.Count()}");
            }
        }
    }
}
