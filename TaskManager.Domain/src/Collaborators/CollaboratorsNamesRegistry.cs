/*
 * Keeps, as an event-sourced aggregate, which user holds each collaborator alias and which display
 * name each user has, so that no two users share an alias. The public methods check the two maps,
 * then pass an event to Apply. The private When handlers are the only code that writes the maps,
 * so every state change goes through an event. A new registry starts with the creation event. A
 * stored registry is rebuilt by handing its event list and stream version to the base class.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameReleased;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Collaborators;

public class CollaboratorsNamesRegistry : EventSourcedEntity<CollaboratorsNamesRegistry>, IAggregateRoot
{
    public override Id<CollaboratorsNamesRegistry> Id { get; protected set; }

    /// <summary>
    /// Maps each alias to the user who holds it. The comparison ignores case, so "Ann" and "ann"
    /// are the same alias.
    /// </summary>
    private readonly IDictionary<string, Id<User>> _aliasesMap = new Dictionary<string, Id<User>>(System.StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the current display name of each user. Assigning a new name does not remove that
    /// user's earlier alias from _aliasesMap; only a release event does.
    /// </summary>
    private readonly IDictionary<Id<User>, ICollaboratorDisplayName> _displayNames = new Dictionary<Id<User>, ICollaboratorDisplayName>();

    public CollaboratorsNamesRegistry(IEnumerable<IEvent> domainEvents, int streamVersion) :
        base(domainEvents, streamVersion)
    { }

    public CollaboratorsNamesRegistry(Id<CollaboratorsNamesRegistry> id)
    {
        // A null id throws ArgumentRequired before any event is applied.
        Assert.ArgumentNotNull<ArgumentRequired>(id, nameof(id));
        Apply(new CollaboratorsNamesRegistryCreatedV2(id));
    }

    private void When(CollaboratorsNamesRegistryCreatedV2 @event)
    {
        Id = @event.Id;
    }

    /// <summary>
    /// Builds the requested name's alias. If another user holds it, tries "Name(1)", "Name(2)" and
    /// so on until an alias is free. An alias held by the same user counts as free. For example, if
    /// another user holds the alias for "Ann" but the alias for "Ann(1)" is free, the result is
    /// "Ann(1)".
    /// </summary>
    public ICollaboratorDisplayName CreateCollaboratorDisplayName(Id<User> collaboratorUserId, string requestedName, IBuildCollaboratorAlias aliasBuilder, IBuildShortName shortNameBuilder)
    {
        string displayName = requestedName;
        string alias = aliasBuilder.FromDisplayName(requestedName);
        var i = 1;
        while (AliasUnavailable(alias, collaboratorUserId))
        {
            // i only passes 10000 after suffixes (1) through (10000) have all been tried, so at
            // most 10001 aliases are checked before the exception.
            if (i > 10000)
            {
                throw new DisplayNameUnavailable(requestedName);
            }
            // The suffix is added to the original request each time, giving "Ann(2)" and never
            // "Ann(1)(2)".
            displayName = $"{requestedName}({i})";
            alias = aliasBuilder.FromDisplayName(displayName);
            i++;
        }
        // The short name comes from the final name, suffix included.
        var shortName = shortNameBuilder.Build(displayName);
        var collaboratorDisplayName = new CollaboratorDisplayName(displayName, alias, shortName);
        
        Apply(new CollaboratorDisplayNameAssignedV2(Id, collaboratorUserId, collaboratorDisplayName));
        return collaboratorDisplayName;
    }

    private void When(CollaboratorDisplayNameAssignedV2 displayNameAssigned)
    {
        // The indexer overwrites existing entries instead of throwing, so replaying or reassigning
        // to the same key is allowed.
        _aliasesMap[displayNameAssigned.DisplayName.Alias] = displayNameAssigned.CollaboratorUserId;
        _displayNames[displayNameAssigned.CollaboratorUserId] = displayNameAssigned.DisplayName;
    }

    /// <summary>
    /// A null name returns true with no event. A held alias must belong to the given user, or
    /// AliasedCollaboratorMismatch is thrown. An alias that nobody holds returns false and applies
    /// nothing.
    /// </summary>
    public bool ReleaseCollaboratorDisplayName(Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        if (displayName == null)
        {
            return true;
        }
        if (_aliasesMap.ContainsKey(displayName.Alias))
        {
            Assert.True<AliasedCollaboratorMismatch>(_aliasesMap[displayName.Alias] == collaboratorUserId, [collaboratorUserId, displayName.Alias]);
            Apply(new CollaboratorDisplayNameReleasedV2(Id, collaboratorUserId, displayName));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes the user's display-name entry even if it differs from the released name.
    /// </summary>
    private void When(CollaboratorDisplayNameReleasedV2 displayNameReleased)
    {
        if (_aliasesMap.ContainsKey(displayNameReleased.DisplayName.Alias))
        {
            _aliasesMap.Remove(displayNameReleased.DisplayName.Alias);
        }
        if (_displayNames.ContainsKey(displayNameReleased.CollaboratorUserId))
        {
            _displayNames.Remove(displayNameReleased.CollaboratorUserId);
        }
    }

    /// <summary>
    /// If the new alias already belongs to this user, only the display text changes: alias and
    /// short name are kept. Otherwise the old name is released and a new one is created, which may
    /// add a suffix.
    /// </summary>
    public ICollaboratorDisplayName UpdateDisplayName(Id<User> collaboratorUserId, ICollaboratorDisplayName collaboratorDisplayName, string requestedDisplayName, IBuildCollaboratorAlias aliasBuilder, IBuildShortName shortNameBuilder)
    {
        var proposalAlias = aliasBuilder.FromDisplayName(requestedDisplayName);
        if (_aliasesMap.TryGetValue(proposalAlias, out var aliasedCollaboratorUserId) && aliasedCollaboratorUserId == collaboratorUserId)
        {
            if (collaboratorDisplayName.DisplayName != requestedDisplayName)
            {
                // ShortName is not rebuilt from the new text.
                var changedDisplayName = new CollaboratorDisplayName(requestedDisplayName, collaboratorDisplayName.Alias, collaboratorDisplayName.ShortName);
                Apply(new CollaboratorDisplayNameAssignedV2(Id, collaboratorUserId, changedDisplayName));
                return changedDisplayName;
            }
            else
            {
                return collaboratorDisplayName;
            }
        }
        // Releasing first frees the old alias for other users. The return value is ignored, so an
        // unknown old alias does not stop the new assignment.
        ReleaseCollaboratorDisplayName(collaboratorUserId, collaboratorDisplayName);
        return CreateCollaboratorDisplayName(collaboratorUserId, requestedDisplayName, aliasBuilder, shortNameBuilder);
    }

    public ICollaboratorDisplayName TransferDisplayName(Id<User> userId, ICollaboratorDisplayName displayName, Id<User> targetUserId)
    {
        // The alias must be unheld or held by the source or the target user. Afterwards it maps to
        // the target, and the source's _displayNames entry is left in place.
        if (_aliasesMap.TryGetValue(displayName.Alias, out var aliasedCollaboratorUserId))
        {
            Assert.True<AliasedCollaboratorMismatch>(aliasedCollaboratorUserId == userId || aliasedCollaboratorUserId == targetUserId, [aliasedCollaboratorUserId, displayName.Alias]);
        }
        Apply(new CollaboratorDisplayNameAssignedV2(Id, targetUserId, displayName));
        return displayName;
    }

    /// <summary>
    /// An unheld alias is free. A held alias counts as free only for the user who holds it.
    /// </summary>
    public bool IsAliasAvailable(Id<User>? collaboratorUserId, string alias)
    {
        if (_aliasesMap.TryGetValue(alias, out var aliasedCollaboratorUserId))
        {
            return aliasedCollaboratorUserId == collaboratorUserId;
        }
        return true;
    }
    
    public ICollaboratorDisplayName? GetCollaboratorDisplayName(Id<User> collaboratorUserId)
    {
        if (!_displayNames.TryGetValue(collaboratorUserId, out var collaboratorDisplayName))
        {
            collaboratorDisplayName = null;
        }
        return collaboratorDisplayName;
    }

    /// <summary>
    /// The inverse of IsAliasAvailable, used by the suffix loop in CreateCollaboratorDisplayName.
    /// </summary>
    private bool AliasUnavailable(string alias, Id<User> collaboratorUserId)
    {
        return TryGetAliasedCollaboratorUserId(alias, out var aliasedCollaboratorUserId) && aliasedCollaboratorUserId != collaboratorUserId;
    }

    private bool TryGetAliasedCollaboratorUserId(string aliasProposal, out Id<User> aliasedCollaboratorUserId)
    {
        return _aliasesMap.TryGetValue(aliasProposal, out aliasedCollaboratorUserId);
    }

    /// <summary>
    /// A value object whose equality and hash use DisplayName, Alias and ShortName.
    /// </summary>
    public class CollaboratorDisplayName : ICollaboratorDisplayName, System.IEquatable<ICollaboratorDisplayName>
    {
        private readonly System.Lazy<string> _toString;
        
        #pragma warning disable CS8618 // Serialization friendly
        private CollaboratorDisplayName()
        #pragma warning restore CS8618 // Non-nullable field must contain a value.
        {}
        public CollaboratorDisplayName(string displayName, string alias, string shortName)
        {
            DisplayName = displayName;
            Alias = alias;
            ShortName = shortName;
            // The lambda captures the constructor arguments, so the text is fixed at construction,
            // e.g. "Ann (@ann)".
            _toString = new System.Lazy<string>(() => $"{displayName} (@{alias})");
        }
        public string DisplayName { get; protected set; }
        public string Alias { get; protected set; }
        public string ShortName { get; protected set; }
        /// <summary>
        /// Accepts any ICollaboratorDisplayName implementation with equal strings. Equals(object)
        /// below also requires the same runtime type.
        /// </summary>
        public bool Equals(ICollaboratorDisplayName? other)
        {
            if (other is null)
            {
                return false;
            }
            return DisplayName == other.DisplayName && Alias == other.Alias && ShortName == other.ShortName;
        }
        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ICollaboratorDisplayName)obj);
        }
        /// <summary>
        /// Uses the same three fields as Equals, so equal values hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(DisplayName, Alias, ShortName);
        }
        public static bool operator ==(CollaboratorDisplayName? c1, CollaboratorDisplayName? c2)
        {
            if (c1 is null)
            {
                return c2 is null;
            }
            return c1.Equals((ICollaboratorDisplayName?)c2);
        }
        public static bool operator !=(CollaboratorDisplayName? c1, CollaboratorDisplayName? c2)
        {
            return !(c1 == c2);
        }
        public override string ToString()
        {
            return this._toString.Value;
        }
    }
}
