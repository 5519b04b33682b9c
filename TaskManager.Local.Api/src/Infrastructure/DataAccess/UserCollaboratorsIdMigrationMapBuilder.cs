/*
 * Builds a user's collaborator id migration map from the migrations_collaborator_migration_map
 * rows owned by that user, read with Dapper. Each row feeds three lookups: old to new collaborator
 * id, collaborator user id to new id, and new id back to user id. Built maps are kept in a static
 * dictionary keyed by user id for the life of the process.
 */
using Dapper;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.DomainEventsUpcasting;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    public class UserCollaboratorsIdMigrationMapBuilder : IBuildUserCollaboratorsIdMigrationMap
    {
        /// <summary>
        /// Settable properties let Dapper fill each record by matching column names.
        /// </summary>
        private struct MapRecord
        {
            public string OldCollaboratorId { get; set; }
            public string NewCollaboratorId { get; set; }
            public string CollaboratorUserId { get; set; }
        }

        private const string QueryText =
        @"
SELECT OldCollaboratorId, NewCollaboratorId, CollaboratorUserId
FROM migrations_collaborator_migration_map
WHERE CollaboratorOwnerUserId = @userId;
";

        private static readonly ConcurrentDictionary<Id<User>, UserCollaboratorsIdMigrationMap>
            UsersMigrationsMaps =
                new ConcurrentDictionary<Id<User>, UserCollaboratorsIdMigrationMap>();

        private readonly IDbConnectionFactory _dbConnectionFactory;

        public UserCollaboratorsIdMigrationMapBuilder(
            IDbConnectionFactory dbConnectionFactory)
        {
            _dbConnectionFactory = dbConnectionFactory;
        }

        public UserCollaboratorsIdMigrationMap BuildForUser(Id<User> userId)
        {
            // Two threads missing at once both query the database; TryAdd keeps the first map and
            // each caller returns the one it built. An empty map is cached too, so a user without
            // rows is not queried again.
            if (!UsersMigrationsMaps.TryGetValue(userId, out UserCollaboratorsIdMigrationMap mapping))
            {
                mapping = BuildMapFromDb(in userId);
                UsersMigrationsMaps.TryAdd(userId, mapping);
            }

            return mapping;
        }

        private UserCollaboratorsIdMigrationMap BuildMapFromDb(in Id<User> userId)
        {
            IEnumerable<MapRecord> records = null;

            using (IDbConnection dbConnection = _dbConnectionFactory.Create())
            {
                // Dapper's Query buffers by default, so the rows are read before the connection is
                // disposed and can be enumerated after it.
                records = dbConnection.Query<MapRecord>(
                    QueryText,
                    new { userId }
                );
            }

            var oldIdToNewId =
                new ConcurrentDictionary<Id<Collaborator>, Id<Collaborator>>();
            var userIdToCollaboratorId =
                new ConcurrentDictionary<Id<User>, Id<Collaborator>>();
            var collaboratorIdToUserId =
                new ConcurrentDictionary<Id<Collaborator>, Id<User>>();

            foreach (MapRecord record in records)
            {
                // The string columns convert implicitly to the id types; TryAdd keeps the first
                // row per key, so rows mapping old A to X then A to Y leave A mapped to X.
                oldIdToNewId.TryAdd(record.OldCollaboratorId, record.NewCollaboratorId);
                userIdToCollaboratorId.TryAdd(record.CollaboratorUserId, record.NewCollaboratorId);
                collaboratorIdToUserId.TryAdd(record.NewCollaboratorId, record.CollaboratorUserId);
            }

            return new UserCollaboratorsIdMigrationMap(
                oldIdToNewId,
                userIdToCollaboratorId,
                collaboratorIdToUserId);
        }
    }
}
