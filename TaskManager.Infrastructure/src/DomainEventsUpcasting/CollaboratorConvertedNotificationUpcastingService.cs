/*
 * Rewrites stored V1 collaborator-converted notification events (created and dismissed) into V2
 * events. In each V2 event the collaborator id is replaced by the one a per-user migration map
 * gives for the scope owner, and the entity id is derived from that same new id. The maps are
 * built through the injected builder and cached in a static dictionary that every instance shares.
 * Later upcasts for the same owner reuse the cached map. Any other event type yields null.
 */
using System.Collections.Concurrent;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Notifications.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class CollaboratorConvertedNotificationUpcastingService : EventsUpcastingService<CollaboratorConvertedNotification>
{
	private readonly UserProfile _scopeOwner;
	private readonly IBuildUserCollaboratorsIdMigrationMap _collaboratorsIdMigrationMapBuilder;

	/// <summary>
	/// Static cache keyed by user id and shared across instances; nothing in this class removes
	/// entries, so a built map stays for the process lifetime.
	/// </summary>
	private static readonly ConcurrentDictionary<Id<User>, UserCollaboratorsIdMigrationMap> UsersCollaboratorsIdMigrationMaps = new ();

	public CollaboratorConvertedNotificationUpcastingService(UserProfile scopeOwner, IBuildUserCollaboratorsIdMigrationMap collaboratorsIdMigrationMapBuilder)
	{
		_scopeOwner = scopeOwner;
		_collaboratorsIdMigrationMapBuilder = collaboratorsIdMigrationMapBuilder;
	}

	protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
	{
		// Only the two V1 types are converted; any other event gives null, not an empty
		// collection.
		return @event switch
		{
			CollaboratorConvertedNotificationCreatedV1 notificationCreatedV1 => Upcast(notificationCreatedV1),
			CollaboratorConvertedNotificationDismissedV1 notificationDismissedV1 => Upcast(notificationDismissedV1),
			_ => null
		};
	}

	private IReadOnlyCollection<IEvent> Upcast(CollaboratorConvertedNotificationCreatedV1 notificationCreatedV1)
	{
		// Both ids come from the same map lookup, so the V2 event's identity changes only when the
		// map assigns a different collaborator id.
		var entityId = BuildBackwardCompatibleEntityIdentifier(notificationCreatedV1.CollaboratorId);
		var collaboratorId = MigrateCollaboratorId(notificationCreatedV1.CollaboratorId);

		return new[] { new CollaboratorConvertedNotificationCreatedV2(entityId, notificationCreatedV1.OwnerUserId, collaboratorId, notificationCreatedV1) };
	}

	private IReadOnlyCollection<IEvent> Upcast(CollaboratorConvertedNotificationDismissedV1 notificationDismissedV1)
	{
		var entityId = BuildBackwardCompatibleEntityIdentifier(notificationDismissedV1.CollaboratorId);
		var collaboratorId = MigrateCollaboratorId(notificationDismissedV1.CollaboratorId);

		return new List<IEvent> { new CollaboratorConvertedNotificationDismissedV2(entityId, notificationDismissedV1.OwnerUserId, collaboratorId, notificationDismissedV1.DismissedAt, notificationDismissedV1) };
	}

	private Id<Collaborator> MigrateCollaboratorId(Id<Collaborator> collaboratorId)
	{
		var idMigrationMap = GetCollaboratorsIdMigrationMap(_scopeOwner.UserId);

		return idMigrationMap.GetNewCollaboratorId(collaboratorId);
	}

	/// <summary>
	/// The entity id is the migrated collaborator id plus a fixed suffix, e.g. a collaborator
	/// mapped to id X gives entity id "X:ccn", so every event of one collaborator gets the same id.
	/// </summary>
	private Id<CollaboratorConvertedNotification> BuildBackwardCompatibleEntityIdentifier(Id<Collaborator> collaboratorId)
	{
		var userId = _scopeOwner.UserId;

		// map change is deterministic, so we encode the state of map in event id
		// event upcasting will be invoked on each emitted/stored event and map change will cause changes to event IDs,
		// while the content will be otherwise unchanged
		var idMigrationMap = GetCollaboratorsIdMigrationMap(_scopeOwner.UserId);
		var newCollaboratorId = idMigrationMap.GetNewCollaboratorId(collaboratorId);

		return new Id<CollaboratorConvertedNotification>($"{newCollaboratorId}:ccn");
	}

	private UserCollaboratorsIdMigrationMap GetCollaboratorsIdMigrationMap(Id<User> userId)
	{
		// This check-then-add is not locked. Concurrent first calls for one user may each build a
		// map; TryAdd keeps the first one stored, but each caller returns the map it built itself.
		if (!UsersCollaboratorsIdMigrationMaps.TryGetValue(userId, out var migrationMap))
		{
			migrationMap = _collaboratorsIdMigrationMapBuilder.BuildForUser(userId);
			UsersCollaboratorsIdMigrationMaps.TryAdd(userId, migrationMap);
		}

		return migrationMap;
	}
}
