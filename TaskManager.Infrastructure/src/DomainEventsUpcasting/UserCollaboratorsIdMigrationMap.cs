/*
 * Answers id lookups between old collaborator ids, new collaborator ids and user ids, backed by
 * three concurrent dictionaries that the caller supplies and fills. Each lookup throws
 * ArgumentException naming the missing id instead of returning a default, so callers must only ask
 * for ids the maps already hold.
 */
using System.Collections.Concurrent;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class UserCollaboratorsIdMigrationMap(
    ConcurrentDictionary<Id<Collaborator>, Id<Collaborator>> collaboratorsIdsMap,
    ConcurrentDictionary<Id<User>, Id<Collaborator>> collaboratorIdByUserIdMap,
    ConcurrentDictionary<Id<Collaborator>, Id<User>> userIdByCollaboratorsIdMap)
{
    /// <summary>
    /// The dictionaries are held by reference, so entries the caller adds after construction are
    /// visible to later lookups.
    /// </summary>
    private readonly ConcurrentDictionary<Id<Collaborator>, Id<Collaborator>> _collaboratorsIdsMap = collaboratorsIdsMap;
    private readonly ConcurrentDictionary<Id<User>, Id<Collaborator>> _collaboratorIdByUserIdMap = collaboratorIdByUserIdMap;
    private readonly ConcurrentDictionary<Id<Collaborator>, Id<User>> _userIdByCollaboratorsIdMap = userIdByCollaboratorsIdMap;

    public Id<Collaborator> GetNewCollaboratorId(Id<Collaborator> oldCollaboratorId)
    {
        if (!_collaboratorsIdsMap.TryGetValue(oldCollaboratorId, out var newCollaboratorId))
        {
            throw new ArgumentException($"Unknown id map for collaborator: {oldCollaboratorId}");
        }

        return newCollaboratorId;
    }

    public Id<Collaborator> GetNewCollaboratorIdByUserId(Id<User> collaboratorUserId)
    {
        if (!_collaboratorIdByUserIdMap.TryGetValue(collaboratorUserId, out var newCollaboratorId))
        {
            throw new ArgumentException($"Unknown id map for user: {collaboratorUserId}");
        }

        return newCollaboratorId;
    }

    /// <summary>
    /// Reads the third map, whose keys are the collaborator ids passed in here, and returns the
    /// user id stored for that key.
    /// </summary>
    public Id<User> GetUserIdByNewCollaboratorId(Id<Collaborator> collaboratorId)
    {
        if (!_userIdByCollaboratorsIdMap.TryGetValue(collaboratorId, out var userId))
        {
            throw new ArgumentException($"Unknown user id map for collaborator: {collaboratorId}");
        }

        return userId;
    }
}
