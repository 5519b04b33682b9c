/*
 * Event-sourced repository for Collaborator entities that can also be looked up by user. It
 * derives the collaborator id from the user id and loads that stream through the base class.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class CollaboratorsRepository :
    EventSourcedEntityRepository<Collaborator>,
    ICollaboratorsRepository
{
    private readonly IGenerateCollaboratorId _idGenerator;

    public CollaboratorsRepository(
        IGenerateCollaboratorId idGenerator,
        IEventsStream<Collaborator> eventsStream,
        IApplyEventId eventIdApplicator,
        IMapEventStream<Collaborator> mapper,
        IApplyCorrelationId correlationIdApplicator,
        IUpcastEvents<Collaborator> eventsUpcaster,
        ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
        _idGenerator = idGenerator;
    }

    /// <summary>
    /// Loads inside the caller's transaction. If the derived stream has no events it returns null,
    /// and no fallback entity is created.
    /// </summary>
    public Task<Collaborator> GetByUserId(IDbTransaction transaction, Id<User> userid)
    {
        return GetByIdAsync(transaction, _idGenerator.GenerateFor(userid));
    }

    public Collaborator GetByUserId(Id<User> userid)
    {
        return GetById(_idGenerator.GenerateFor(userid));
    }

    /// <summary>
    /// Passes straight through to the base GetById; like the user-based lookups, it can return
    /// null.
    /// </summary>
    public Collaborator GetByCollaboratorId(Id<Collaborator> collaboratorId)
    {
        return GetById(collaboratorId);
    }
}
