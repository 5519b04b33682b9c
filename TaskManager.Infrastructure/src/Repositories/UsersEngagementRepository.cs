/*
 * Event-sourced repository for a user's engagement entity. The entity id is derived from the user
 * id by the injected generator, and the stored entity is loaded by that id. The user local-time
 * handler is used only when nothing is stored, to build a new engagement for that user.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.UsersEngagement;
using TaskManager.Common;
using TaskManager.Domain.UsersEngagement;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;
using TaskManager.Domain.Users;
using TaskManager.Common.Date;

namespace TaskManager.Infrastructure.Repositories
{
    
    public class UsersEngagementRepository : EventSourcedEntityRepository<UserEngagement>, IUsersEngagementRepository
    {
        /// <summary>
        /// Maps a user id to the engagement entity id used for lookup and creation.
        /// </summary>
        private readonly IGenerateUserEngagementId _userEngagementIdGenerator;
        private readonly IHandleUserLocalTime _userClock;

        public UsersEngagementRepository(IGenerateUserEngagementId userEngagementIdGenerator, IHandleUserLocalTime userClock,
                                              IMapEventStream<UserEngagement> mapper, IApplyEventId eventIdApplicator, 
                                              IApplyCorrelationId correlationIdApplicator, IEventsStream<UserEngagement> eventsStream,
                                              IUpcastEvents<UserEngagement> eventsUpcaster, ILoggerFactory loggerFactory)
            : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
        {
            _userEngagementIdGenerator = userEngagementIdGenerator;
            _userClock = userClock;
        }

        public UserEngagement GetByUserId(Id<User> userId)
        {
            var userEngagementId = _userEngagementIdGenerator.GenerateForUser(userId);
            // Never returns null. A missing entity becomes a new, unsaved UserEngagement that
            // receives the clock.
            return GetById(userEngagementId) ?? new UserEngagement(userEngagementId, userId, _userClock);
        }
    }
}
