/*
 * Event-sourced repository for Inbox entities with a per-user lookup, where the inbox id is
 * generated from the user id.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Inbox;
using TaskManager.Common;
using TaskManager.Domain.Inbox;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class InboxRepository :
    EventSourcedEntityRepository<Domain.Inbox.Inbox>,
    IInboxRepository
{
    private readonly IGenerateInboxId _inboxIdGenerator;

    public InboxRepository(IGenerateInboxId inboxIdGenerator, IApplyEventId eventIdApplicator,
        IApplyCorrelationId correlationIdApplicator, IEventsStream<Domain.Inbox.Inbox> eventsStream,
        IUpcastEvents<Domain.Inbox.Inbox> eventsUpcaster, ILoggerFactory loggerFactory) : base(eventIdApplicator,
        correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
        _inboxIdGenerator = inboxIdGenerator;
    }

    /// <summary>
    /// When the derived stream is empty or missing, a new Inbox is built from that id and the user
    /// id, so a user with no stored events still gets an inbox. The new inbox is not persisted
    /// here.
    /// </summary>
    public Domain.Inbox.Inbox GetForUser(Id<User> userId)
    {
        var inboxId = _inboxIdGenerator.GenerateForUserId(userId);

        return GetById(inboxId) ?? new Domain.Inbox.Inbox(inboxId, userId);
    }
}
