/*
 * Rewrites stored collaborator events of older versions into their current shapes as a stream is
 * read, so the rest of the code only sees CollaboratorCreatedV7, CollaboratorInvitedV3 and the V2
 * forms of the other events. The base class calls Upcast with each event, and a type switch sends
 * it to a version-specific overload; any other event type gets null. Older events carry
 * collaborator ids from before a migration, so these ids are translated through a per-owner
 * migration map. That map is built on first use and cached in a static dictionary shared by every
 * instance. Creation events are also expanded: V1–V3 add a display-name attachment, and V1–V6 all
 * add an EditorAdded event naming the scope owner, whose ids come from the supplied generator.
 */
using System.Collections.Concurrent;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.Domain.Collaborators.Events.CollaboratorCreated;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvitationProposalSnoozed;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvited;
using TaskManager.Domain.Collaborators.Events.EditorAdded;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

/// <summary>
/// Each instance is bound to one scope owner, whose user id both picks the migration map and
/// becomes the editor in every EditorAddedV1 this class emits.
/// </summary>
public class CollaboratorUpcastingService : EventsUpcastingService<Collaborator>
{
    /// <summary>
    /// Used only by the CollaboratorCreated V1–V5 paths; V6 supplies its own avatar variant.
    /// </summary>
    private readonly ISelectAvatarVariant _avatarVariantSelector;
    private readonly IBuildUserCollaboratorsIdMigrationMap _collaboratorsIdMigrationMapBuilder;
    /// <summary>
    /// Its UserId keys the migration map lookup and is recorded as the editor on every
    /// EditorAddedV1 produced here.
    /// </summary>
    private readonly UserProfile _scopeOwner;

    public CollaboratorUpcastingService(ISelectAvatarVariant avatarVariantSelector,
        UserProfile scopeOwner,
        IBuildUserCollaboratorsIdMigrationMap collaboratorsIdMigrationMapBuilder)
    {
        _avatarVariantSelector = avatarVariantSelector;
        _scopeOwner = scopeOwner;
        _collaboratorsIdMigrationMapBuilder = collaboratorsIdMigrationMapBuilder;
    }

    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        // Each case binds the concrete type, so the call picks the matching private overload; only
        // the creation events need the id generator because only they emit extra events.
        return @event switch
        {
            CollaboratorCreatedV1 v1 => Upcast(v1, eventIdGenerator),
            CollaboratorCreatedV2 v2 => Upcast(v2, eventIdGenerator),
            CollaboratorCreatedV3 v3 => Upcast(v3, eventIdGenerator),
            CollaboratorCreatedV4 v4 => Upcast(v4, eventIdGenerator),
            CollaboratorCreatedV5 v5 => Upcast(v5, eventIdGenerator),
            CollaboratorCreatedV6 v6 => Upcast(v6, eventIdGenerator),
            CollaboratorAdditionalEmailAddedV1 v1 => Upcast(v1),
            CollaboratorAdditionalEmailRemovedV1 v1 => Upcast(v1),
            CollaboratorEmailChangedV1 v1 => Upcast(v1),
            CollaboratorEmailRemovedV1 v1 => Upcast(v1),
            CollaboratorConvertedToRealV1 v1 => Upcast(v1),
            CollaboratorInvitedV1 v1 => Upcast(v1),
            CollaboratorInvitedV2 v2 => Upcast(v2),
            AssigneeInvitedV1 v1 => Upcast(v1),
            AssigneeInvitedV2 v2 => Upcast(v2),
            AssigneeInvitedV3 v3 => Upcast(v3),
            CollaboratorInvitationProposalSnoozedV1 v1 => Upcast(v1),
            CollaboratorDisplayNameAttachedV1 v1 => Upcast(v1),
            _ => null
        };
    }

    /// <summary>
    /// Yields three events in order: the V7 creation, a display-name attachment and the editor
    /// addition, all stamped with the source event's OccuredAt. The alias and short name are fresh
    /// random GUID strings, so upcasting the same V1 event twice gives different values.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV1 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var avatarVariant = _avatarVariantSelector.Select(collaboratorCreated.UserId, collaboratorCreated.IsVirtualUser);

        var displayName = collaboratorCreated.DisplayName;
        ICollaboratorDisplayName collaboratorDisplayName =
            new UpcastedDisplayName(collaboratorCreated.DisplayName, Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

        // Both extra event ids come from the same source event, and the display-name id is drawn
        // first. Swapping these two calls would swap the ids given to the display-name and editor
        // events.
        var displayNameEventId = eventIdGenerator.GetNextId(collaboratorCreated);

        // The map translates the stored old id into the new aggregate id, and the user id is then
        // looked up from that new id. The migration must therefore come before
        // GetCollaboratorUserId.
        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorCreated.Id);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);

        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorAggregateId, collaboratorUserId, collaboratorCreated.IsVirtualUser,
                isConfirmed: !collaboratorCreated.IsVirtualUser, displayName, collaboratorCreated.EmailAddress,
                collaboratorCreated.AvatarPath, avatarVariant,
                collaboratorCreated),
            new CollaboratorDisplayNameAttachedV2(collaboratorAggregateId, collaboratorUserId,
                collaboratorDisplayName, displayNameEventId, collaboratorCreated.OccuredAt),
            new EditorAddedV1(collaboratorAggregateId, collaboratorUserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// Same three-event expansion as V1, except that confirmation is taken directly from the stored
    /// IsVerified flag.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV2 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var avatarVariant = _avatarVariantSelector.Select(collaboratorCreated.UserId, collaboratorCreated.IsVirtualUser);

        var displayName = collaboratorCreated.DisplayName;
        ICollaboratorDisplayName collaboratorDisplayName =
            new UpcastedDisplayName(collaboratorCreated.DisplayName, Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

        var displayNameEventId = eventIdGenerator.GetNextId(collaboratorCreated);
        
        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorCreated.Id);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);
        
        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorAggregateId, collaboratorUserId, collaboratorCreated.IsVirtualUser,
                collaboratorCreated.IsVerified, displayName, collaboratorCreated.EmailAddress, collaboratorCreated.AvatarPath, avatarVariant,
                collaboratorCreated),
            new CollaboratorDisplayNameAttachedV2(collaboratorAggregateId,collaboratorUserId,
                collaboratorDisplayName, displayNameEventId, collaboratorCreated.OccuredAt),
            new EditorAddedV1(collaboratorAggregateId, collaboratorUserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// Follows the V2 path unchanged: the avatar variant is selected, ids are migrated, and three
    /// events are emitted with confirmation taken from IsVerified.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV3 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var avatarVariant = _avatarVariantSelector.Select(collaboratorCreated.UserId, collaboratorCreated.IsVirtualUser);

        var displayName = collaboratorCreated.DisplayName;
        ICollaboratorDisplayName collaboratorDisplayName =
            new UpcastedDisplayName(collaboratorCreated.DisplayName, Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

        var displayNameEventId = eventIdGenerator.GetNextId(collaboratorCreated);

        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorCreated.Id);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);
        
        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorAggregateId, collaboratorUserId, collaboratorCreated.IsVirtualUser,
                collaboratorCreated.IsVerified, displayName, collaboratorCreated.EmailAddress, collaboratorCreated.AvatarPath, avatarVariant,
                collaboratorCreated),
            new CollaboratorDisplayNameAttachedV2(collaboratorAggregateId, collaboratorUserId,
                collaboratorDisplayName, displayNameEventId, collaboratorCreated.OccuredAt),
            new EditorAddedV1(collaboratorAggregateId, collaboratorUserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// The display name is read from OriginalDisplayName, and no display-name attachment is
    /// emitted. That gives two events and a single GetNextId call.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV4 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var avatarVariant = _avatarVariantSelector.Select(collaboratorCreated.UserId, collaboratorCreated.IsVirtualUser);

        var displayName = collaboratorCreated.OriginalDisplayName;

        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorCreated.Id);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);
        
        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorAggregateId, collaboratorUserId, collaboratorCreated.IsVirtualUser,
                collaboratorCreated.IsVerified, displayName, collaboratorCreated.EmailAddress, collaboratorCreated.AvatarPath, avatarVariant,
                collaboratorCreated),
            new EditorAddedV1(collaboratorAggregateId, collaboratorUserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// The stored Id and UserId are used as they are, with no migration map lookup. Only the avatar
    /// variant still has to be selected.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV5 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var avatarVariant = _avatarVariantSelector.Select(collaboratorCreated.UserId, collaboratorCreated.IsVirtualUser);

        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);
        
        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorCreated.Id, collaboratorCreated.UserId, 
                collaboratorCreated.IsVirtualUser, collaboratorCreated.IsVerified, collaboratorCreated.OriginalDisplayName, 
                collaboratorCreated.EmailAddress, collaboratorCreated.AvatarPath, avatarVariant, collaboratorCreated),
            new EditorAddedV1(collaboratorCreated.Id, collaboratorCreated.UserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// Everything needed for V7 is already stored, including the avatar variant. The only added
    /// work is drawing one id for the editor event.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorCreatedV6 collaboratorCreated,
        IGenerateNextEventId eventIdGenerator)
    {
        var editorAddedEventId = eventIdGenerator.GetNextId(collaboratorCreated);

        return new IEvent[]
        {
            new CollaboratorCreatedV7(collaboratorCreated.Id, collaboratorCreated.UserId, 
                collaboratorCreated.IsVirtualUser, collaboratorCreated.IsVerified, collaboratorCreated.OriginalDisplayName, 
                collaboratorCreated.EmailAddress, collaboratorCreated.AvatarPath, collaboratorCreated.AvatarVariant, collaboratorCreated),
            new EditorAddedV1(collaboratorCreated.Id, collaboratorCreated.UserId, _scopeOwner.UserId, editorAddedEventId, collaboratorCreated.OccuredAt)
        };
    }

    /// <summary>
    /// The email, conversion, snooze and V1 invitation upcasters share one pattern: migrate the
    /// collaborator id, look up its user id, and emit exactly one newer-version event. The source
    /// event is passed along as the last constructor argument.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorAdditionalEmailAddedV1 emailAdded)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(emailAdded.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new IEvent[]
        {
            new CollaboratorAdditionalEmailAddedV2(collaboratorAggregateId, collaboratorUserId, emailAdded.Email, emailAdded)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(CollaboratorAdditionalEmailRemovedV1 emailRemoved)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(emailRemoved.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new IEvent[]
        {
            new CollaboratorAdditionalEmailRemovedV2(collaboratorAggregateId, collaboratorUserId, emailRemoved.Email, emailRemoved)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(CollaboratorEmailChangedV1 emailChanged)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(emailChanged.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new IEvent[]
        {
            new CollaboratorEmailChangedV2(collaboratorAggregateId, collaboratorUserId, emailChanged.Email, emailChanged)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(CollaboratorEmailRemovedV1 emailRemoved)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(emailRemoved.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new IEvent[]
        {
            new CollaboratorEmailRemovedV2(collaboratorAggregateId, collaboratorUserId, emailRemoved)
        };
    }

    /// <summary>
    /// The converted collaborator and the real collaborator it became are migrated separately
    /// through the same owner's map. Both ids must therefore be present in that map.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorConvertedToRealV1 collaboratorConverted)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorConverted.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var realCollaboratorAggregateId = MigrateCollaboratorId(collaboratorConverted.RealCollaboratorId);
        var realCollaboratorUserId = GetCollaboratorUserId(realCollaboratorAggregateId);
        
        return new IEvent[]
        {
            new CollaboratorConvertedToRealV2(collaboratorAggregateId, collaboratorUserId, realCollaboratorAggregateId, 
                realCollaboratorUserId, collaboratorConverted)
        };
    }

    /// <summary>
    /// The inviting user's id goes through MigrateUserId, which returns it unchanged, while the
    /// collaborator id is migrated like the other V1 events.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorInvitedV1 collaboratorInvited)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(collaboratorInvited.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var invitingUserId = MigrateUserId(collaboratorInvited.InvitingUserId);
        
        // Every invitation upcast by this class gets the fixed language value "en".
        return new IEvent[] { new CollaboratorInvitedV3(collaboratorAggregateId, collaboratorUserId, invitingUserId, 
            collaboratorInvited.EmailAddress, "en", collaboratorInvited) };
    }

    /// <summary>
    /// V2 already stores the collaborator id, collaborator user id and inviting user id, so they
    /// are copied without any map lookup.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorInvitedV2 collaboratorInvited)
    {
        return new IEvent[]
        {
            new CollaboratorInvitedV3(collaboratorInvited.CollaboratorId, collaboratorInvited.CollaboratorUserId,
                collaboratorInvited.InvitingUserId, collaboratorInvited.EmailAddress,
                "en", collaboratorInvited)
        };
    }

    /// <summary>
    /// Assignee invitations of every version are folded into CollaboratorInvitedV3, so the result
    /// no longer shows by its type that the stored event was an assignee invitation. V1 migrates
    /// its collaborator id, and V2 and V3 copy their stored ids.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(AssigneeInvitedV1 assigneeInvited)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(assigneeInvited.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);

        var invitingUserId = MigrateUserId(assigneeInvited.InvitingUserId);
        
        // new[] infers CollaboratorInvitedV3[], which satisfies IReadOnlyCollection<IEvent>
        // through array covariance.
        return new[] { new CollaboratorInvitedV3(collaboratorAggregateId, collaboratorUserId, invitingUserId, 
            assigneeInvited.EmailAddress, "en", assigneeInvited)};
    }

    private IReadOnlyCollection<IEvent> Upcast(AssigneeInvitedV2 assigneeInvited)
    {
        return new[] {new CollaboratorInvitedV3(assigneeInvited.CollaboratorId, assigneeInvited.CollaboratorUserId, assigneeInvited.InvitingUserId,
            assigneeInvited.EmailAddress, "en", assigneeInvited)};
    }

    private IReadOnlyCollection<IEvent> Upcast(AssigneeInvitedV3 assigneeInvited)
    {
        return new[] {new CollaboratorInvitedV3(assigneeInvited.CollaboratorId, assigneeInvited.CollaboratorUserId, assigneeInvited.InvitingUserId,
            assigneeInvited.EmailAddress, "en", assigneeInvited)};
    }

    /// <summary>
    /// SnoozedAt is carried over unchanged, and only the collaborator ids are migrated.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorInvitationProposalSnoozedV1 invitationProposalSnoozed)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(invitationProposalSnoozed.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new IEvent[] { new CollaboratorInvitationProposalSnoozedV2(collaboratorAggregateId, collaboratorUserId, 
            invitationProposalSnoozed.SnoozedAt, invitationProposalSnoozed) };
    }

    /// <summary>
    /// Unlike the other upcasters, this one keeps the stored EventId and OccuredAt and passes no
    /// source event. The display name object is reused as stored.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CollaboratorDisplayNameAttachedV1 displayNameAttached)
    {
        var collaboratorAggregateId = MigrateCollaboratorId(displayNameAttached.CollaboratorId);
        var collaboratorUserId = GetCollaboratorUserId(collaboratorAggregateId);
        
        return new[] { new CollaboratorDisplayNameAttachedV2(collaboratorAggregateId, collaboratorUserId, 
            displayNameAttached.DisplayName, 
            displayNameAttached.EventId, displayNameAttached.OccuredAt)
        };
    }

    /// <summary>
    /// Static, so the cache is shared by all instances and threads for the life of the process,
    /// keyed by the scope owner's user id. Entries are never removed here.
    /// </summary>
    private static ConcurrentDictionary<Id<User>, UserCollaboratorsIdMigrationMap> _usersCollaboratorsIdMigrationMaps = new ();
    /// <summary>
    /// Translates an old collaborator id into the id used after migration, using the scope owner's
    /// map.
    /// </summary>
    private Id<Collaborator> MigrateCollaboratorId(Id<Collaborator> collaboratorId)
    {
        return GetCollaboratorsIdMigrationMap(_scopeOwner.UserId).GetNewCollaboratorId(collaboratorId);        
    }
    
    /// <summary>
    /// Finds the new collaborator id from a collaborator's user id instead of an old collaborator
    /// id, using the same owner's map.
    /// </summary>
    private Id<Collaborator> MigrateCollaboratorId(Id<User> collaboratorUserId)
    {
        return GetCollaboratorsIdMigrationMap(_scopeOwner.UserId).GetNewCollaboratorIdByUserId(collaboratorUserId);        
    }
    
    /// <summary>
    /// Reverse lookup on the same map, so the argument must already be a migrated id, not an old
    /// one.
    /// </summary>
    private Id<User> GetCollaboratorUserId(Id<Collaborator> collaboratorId)
    {
        return GetCollaboratorsIdMigrationMap(_scopeOwner.UserId).GetUserIdByNewCollaboratorId(collaboratorId);        
    }
    
    /// <summary>
    /// Returns the id unchanged, giving the invitation upcasters one place where inviting-user ids
    /// pass through.
    /// </summary>
    private Id<User> MigrateUserId(Id<User> userId)
    {
        return userId;
    }

    /// <summary>
    /// Minimal ICollaboratorDisplayName holding the name, alias and short name that the V1–V3
    /// creation upcasters wrap into CollaboratorDisplayNameAttachedV2.
    /// </summary>
    private class UpcastedDisplayName: ICollaboratorDisplayName
    {
        public UpcastedDisplayName(string displayName, string alias, string shortName)
        {
            DisplayName = displayName;
            Alias = alias;
            ShortName = shortName;
        }

        public string DisplayName { get; }
        public string? Alias { get; }
        public string? ShortName { get; }
    }

    /// <summary>
    /// Check-then-add on the concurrent dictionary: if two callers miss at the same moment, both
    /// build a map. TryAdd stores only one of them, and a caller whose add fails still returns the
    /// map it built itself.
    /// </summary>
    private UserCollaboratorsIdMigrationMap GetCollaboratorsIdMigrationMap(Id<User> ownerUserId)
    {
        if (!_usersCollaboratorsIdMigrationMaps.TryGetValue(ownerUserId, out var migrationMap))
        {
            // The builder runs only on a cache miss, so its cost is paid about once per owner per
            // process, not once per event.
            migrationMap = _collaboratorsIdMigrationMapBuilder.BuildForUser(ownerUserId);
            _usersCollaboratorsIdMigrationMaps.TryAdd(ownerUserId, migrationMap);
        }

        return migrationMap;
    }
}
