/*
 * Event-sourced repository for CollaboratorsNamesRegistry that adds a per-user lookup. The
 * registry id is derived from the user id, so each user maps to one registry stream.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class CollaboratorsNamesRegistriesRepository :
    EventSourcedEntityRepository<CollaboratorsNamesRegistry>,
    ICollaboratorsNamesRegistriesRepository
{
    private readonly IGenerateCollaboratorsNamesRegistryId _collaboratorsNamesRegistryIds;

    public CollaboratorsNamesRegistriesRepository(IApplyEventId eventIdApplicator, IApplyCorrelationId correlationIdApplicator, IEventsStream<CollaboratorsNamesRegistry> eventsStream, IUpcastEvents<CollaboratorsNamesRegistry> eventsUpcaster, IGenerateCollaboratorsNamesRegistryId collaboratorsNamesRegistryIds, ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
        _collaboratorsNamesRegistryIds = collaboratorsNamesRegistryIds;
    }

    /// <summary>
    /// Does not hand back null for a user with no stored events: the base load returns null, and a
    /// new empty registry with the same derived id is returned in its place. That new registry is
    /// not saved here.
    /// </summary>
    public CollaboratorsNamesRegistry GetForUser(Id<User> userId)
    {
        var collaboratorsNamesRegistryId = _collaboratorsNamesRegistryIds.GenerateForUser(userId);
        return GetById(collaboratorsNamesRegistryId) ?? new CollaboratorsNamesRegistry(collaboratorsNamesRegistryId);
    }
}
