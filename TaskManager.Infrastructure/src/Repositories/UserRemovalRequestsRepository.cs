/*
 * Event-sourced repository for a user's removal requests. The entity id is produced from the user
 * id by the injected generator, and a missing entity is replaced by a new, unsaved one, so lookups
 * never yield null. A synchronous wrapper blocks on the async lookup, and SaveAsync forwards to
 * the base save.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.UserRemovals;
using TaskManager.Common;
using TaskManager.Domain.UserRemovals;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories
{
    public class UserRemovalRequestsRepository : EventSourcedEntityRepository<UserRemovalRequests>, IUserRemovalRequestsRepository
    {
        private readonly IGenerateUserRemovalRequestsId _idGenerator;

        public UserRemovalRequestsRepository(IApplyEventId eventIdApplicator, IApplyCorrelationId correlationIdApplicator, IEventsStream<UserRemovalRequests> eventsStream, 
                                             IMapEventStream<UserRemovalRequests> mapper, IUpcastEvents<UserRemovalRequests> eventsUpcaster,
                                             ILoggerFactory loggerFactory, IGenerateUserRemovalRequestsId idGenerator)
            : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory) => 
            _idGenerator = idGenerator;

        public UserRemovalRequests GetForUser(Id<User> userId)
        {
            // Blocks the calling thread until the async lookup finishes. A failure surfaces
            // through Result wrapped in an AggregateException.
            var task = GetForUserAsync(userId);
            task.ConfigureAwait(false);
            return task.Result;
        }

        public async Task<UserRemovalRequests> GetForUserAsync(Id<User> userId)
        {
            var userRemovalRequestsId = _idGenerator.GenerateForUser(userId);
            // When nothing is stored under the generated id, a fresh entity is built for that id
            // and user. It is not persisted until SaveAsync is called.
            return await GetByIdAsync(userRemovalRequestsId) ?? new UserRemovalRequests(userRemovalRequestsId, userId);
        }

        /// <summary>
        /// Forwards to the base overload with null as its second argument.
        /// </summary>
        public Task SaveAsync(UserRemovalRequests userRemovalRequest) => SaveAsync(userRemovalRequest, null);
    }
}
