/*
 * Event-sourced repository for users that also finds a user by numeric account id. The
 * account-to-user lookup is a virtual hook that throws NotSupportedException here, so
 * GetByAccountId only works in subclasses that override it. Those subclasses can use the protected
 * connection factory.
 */
using Microsoft.Extensions.Logging;
using System;
using TaskManager.Application;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Date;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories
{
    public class UsersRepository : EventSourcedEntityRepository<User>, IUsersRepository
    {
        /// <summary>
        /// Protected so that subclasses implementing the account lookup can open database
        /// connections.
        /// </summary>
        protected readonly IDbConnectionFactory _dbConnectionFactory;

        public UsersRepository(IEventsStream<User> eventsStream, IApplyEventId eventIdApplicator, IApplyCorrelationId correlationIdApplicator,
                               IMapEventStream<User> mapper, IUpcastEvents<User> eventsUpcaster, IDbConnectionFactory dbFactory,
                               ILoggerFactory loggerFactory)
            : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
        {
            _dbConnectionFactory = dbFactory;
        }

        public User? GetByAccountId(long accountId)
        {
            var userId = FindUserIdByAccountId(accountId);
            // An unspecified id means no user has that account, so null is returned without
            // loading anything.
            if (Id.IsUnspecified(userId))
                return null;
            return GetById(userId);
        }

        /// <summary>
        /// Subclasses must override this hook, because the base version throws for every input.
        /// </summary>
        protected virtual Id<Domain.Users.User> FindUserIdByAccountId(long accountId) => throw new NotSupportedException("Must be implemented in specific service");
    }
}
