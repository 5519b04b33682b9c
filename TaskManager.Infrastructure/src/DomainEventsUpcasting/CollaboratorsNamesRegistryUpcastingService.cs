/*
 * Converts V1 collaborators-names-registry events (registry created, display name assigned,
 * display name released) into V2 events. Each V2 event gets an entity id built from the owner's
 * user id and a fixed suffix, so all events of one owner share one registry id. Collaborator user
 * ids pass through GetMigratedUserId, which returns them unchanged. Each V2 constructor also
 * receives the original V1 event. Events of any other type give null.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameReleased;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class CollaboratorsNamesRegistryUpcastingService : EventsUpcastingService<CollaboratorsNamesRegistry>
{
	protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
	{
		// Three V1 types are handled; anything else returns null.
		return @event switch
		{
			CollaboratorsNamesRegistryCreatedV1 namesRegistryCreatedV1 => Upcast(namesRegistryCreatedV1),
			CollaboratorDisplayNameAssignedV1 displayNameAssigned => Upcast(displayNameAssigned),
			CollaboratorDisplayNameReleasedV1 displayNameReleased => Upcast(displayNameReleased),
			_ => null
		};
	}

	private IReadOnlyCollection<IEvent> Upcast(CollaboratorsNamesRegistryCreatedV1 namesRegistryCreated)
	{
		var entityId = BuildBackwardCompatibleId(namesRegistryCreated.OwnerId);

		return new[] { new CollaboratorsNamesRegistryCreatedV2(entityId, namesRegistryCreated) };
	}

	private IReadOnlyCollection<IEvent> Upcast(CollaboratorDisplayNameAssignedV1 displayNameAssigned)
	{
		var entityId = BuildBackwardCompatibleId(displayNameAssigned.OwnerId);
		var collaboratorUserId = GetMigratedUserId(displayNameAssigned.CollaboratorUserId);

		return new[] { new CollaboratorDisplayNameAssignedV2(entityId, collaboratorUserId, displayNameAssigned.DisplayName, displayNameAssigned) };
	}

	private IReadOnlyCollection<IEvent> Upcast(CollaboratorDisplayNameReleasedV1 displayNameReleased)
	{
		var entityId = BuildBackwardCompatibleId(displayNameReleased.OwnerId);
		var collaboratorUserId = GetMigratedUserId(displayNameReleased.CollaboratorUserId);

		return new[] { new CollaboratorDisplayNameReleasedV2(entityId, collaboratorUserId, displayNameReleased.DisplayName, displayNameReleased) };
	}

	/// <summary>
	/// Identity mapping: V2 events carry exactly the collaborator user id of the V1 event.
	/// </summary>
	private Id<User> GetMigratedUserId(Id<User> collaboratorUserId)
	{
		return collaboratorUserId;
	}

	/// <summary>
	/// E.g. owner user id value "u1" gives "u1:cdnr"; the id depends only on the owner, so repeated
	/// upcasts give the same result.
	/// </summary>
	private Id<CollaboratorsNamesRegistry> BuildBackwardCompatibleId(Id<User> userId)
	{
		// backward compatible id that maps to the same identity in the new aggregate type
		return new Id<CollaboratorsNamesRegistry>($"{userId.Value}:cdnr");
	}
}
