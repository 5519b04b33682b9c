/*
 * Models a collaborator as an event-sourced aggregate: public methods check their preconditions
 * and then pass a versioned event to Apply, and the When handlers are the only code that assigns
 * the state properties and the additional-email list. The internal constructor records creation,
 * display name, editor and an optional added-by event, in that order. Removal, deletion, restore,
 * email changes and virtual-to-real conversion all read flags set by earlier events, so what a
 * method does depends on the event history. ConvertToReal builds a second, non-virtual
 * Collaborator and links the two through ReplaceByReal. Equality and hashing use Id only.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorAliasChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.Domain.Collaborators.Events.CollaboratorCreated;
using TaskManager.Domain.Collaborators.Events.CollaboratorDeleted;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvitationProposalSnoozed;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvited;
using TaskManager.Domain.Collaborators.Events.CollaboratorMarkedAsInitial;
using TaskManager.Domain.Collaborators.Events.CollaboratorMarkedAsNotInitial;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;
using TaskManager.Domain.Collaborators.Events.EditorAdded;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Collaborators;

public class Collaborator
    : EventSourcedEntity<Collaborator>,
        IEquatable<Collaborator>,
        IAggregateRoot,
        ICollaborator,
        IProvideCollaboratorUser,
        IProvideVirtualCollaboratorData
{
    /// <summary>
    /// The new modifier hides a member of the same name inherited from the base; nothing in this
    /// class reads it, and InviteCollaborator takes its language from the caller.
    /// </summary>
    public new const string DefaultInvitationLanguage = "en";

    /// <summary>
    /// Changed only by the additional-email added and removed handlers; the public methods filter
    /// duplicates with List.Contains, which compares strings ordinally and case-sensitively.
    /// </summary>
    private readonly List<string> _additionalEmailAddresses = [];

    public Collaborator(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// Used by CollaboratorBuilder and ConvertToReal; when creatorUserId is null, no
    /// CollaboratorAddedV1 event is recorded, which is how ConvertToReal builds its real
    /// collaborator.
    /// </summary>
    protected internal Collaborator(
        Id<Collaborator> id,
        Id<User> userId,
        bool isVirtualUser,
        bool isVerifiedUser,
        string originalDisplayName,
        ICollaboratorDisplayName collaboratorDisplayName,
        string? emailAddress,
        string? avatarPath,
        AvatarVariant avatarVariant,
        Id<User> editorId,
        Id<User>? creatorUserId = null)
    {
        Apply(new CollaboratorCreatedV7(id, userId, isVirtualUser, isVerifiedUser, originalDisplayName, emailAddress, avatarPath, avatarVariant));

        Apply(new CollaboratorDisplayNameAttachedV2(id, userId, collaboratorDisplayName));
        // UserId here reads the property, not the parameter; the property is assigned only in the
        // CollaboratorCreatedV7 handler, so this line relies on the creation event being applied
        // first.
        Apply(new EditorAddedV1(id, UserId, editorId));

        if (creatorUserId.HasValue)
        {
            Apply(new CollaboratorAddedV1(id, userId, isVirtualUser, creatorUserId.Value));
        }
    }

    protected Collaborator() { }

    public override Id<Collaborator> Id { get; protected set; }
    public Id<User> UserId { get; protected set; }

    public string OriginalDisplayName { get; protected set; }
    public ICollaboratorDisplayName DisplayName { get; protected set; }

    public AvatarVariant AvatarVariant { get; private set; }

    public string? EmailAddress { get; protected set; }

    public bool IsVirtualUser { get; protected set; }
    public bool HasBeenConvertedToReal { get; protected set; }

    /// <summary>
    /// Assigned only by the CollaboratorConvertedToRealV2 handler; until then it holds the default
    /// Id value.
    /// </summary>
    public Id<Collaborator> RealCollaboratorId { get; protected set; }

    public bool WasInvited { get; protected set; }
    public IEnumerable<string> AdditionalEmails => _additionalEmailAddresses;

    public bool IsRemoved { get; protected set; }

    public bool IsDeleted { get; protected set; }
    public Id<User> EditorUserId { get; protected set; }

    protected void When(CollaboratorCreatedV7 collaboratorCreated)
    {
        Id = collaboratorCreated.Id;
        UserId = collaboratorCreated.UserId;
        EmailAddress = collaboratorCreated.EmailAddress;
        OriginalDisplayName = collaboratorCreated.OriginalDisplayName;
        IsVirtualUser = collaboratorCreated.IsVirtualUser;
        AvatarVariant = collaboratorCreated.AvatarVariant;
    }

    protected void When(EditorAddedV1 editorAdded)
    {
        EditorUserId = editorAdded.EditorUserId;
    }

    /// <summary>
    /// This handler and the display-name and alias handlers below accept their events without
    /// changing state; DisplayName is set only from CollaboratorDisplayNameAttachedV2 and cleared
    /// only on removal.
    /// </summary>
    protected void When(CollaboratorAddedV1 collaboratorAdded)
    {
    }

    protected void When(CollaboratorDisplayNameAttachedV2 collaboratorDisplayNameAttached)
    {
        DisplayName = collaboratorDisplayNameAttached.DisplayName;
    }

    protected void When(CollaboratorOwnDisplayNameChangedV1 collaboratorOwnDisplayNameChanged)
    {
    }

    protected void When(CollaboratorDisplayNameChangedV1 displayNameChanged)
    {
    }

    protected void When(CollaboratorDisplayNameChangedV2 displayNameChanged)
    {
    }

    protected void When(CollaboratorDisplayNameChangedV3 collaboratorDisplayNameChanged)
    {
    }

    protected void When(CollaboratorAliasChangedV1 collaboratorAliasChanged)
    {
    }

    protected void When(CollaboratorAliasChangedV2 collaboratorAliasChanged)
    {
    }


    public void AddAdditionalEmail(string email)
    {
        // A removed collaborator is ignored silently, before the argument check, so even an empty
        // email does not throw in that case.
        if (IsRemoved) return;

        Assert.NotEmpty<ArgumentRequired>(email, nameof(email));

        if (!_additionalEmailAddresses.Contains(email))
        {
            Apply(new CollaboratorAdditionalEmailAddedV2(Id, UserId, email));
        }
    }

    protected void When(CollaboratorAdditionalEmailAddedV2 emailAdded)
    {
        _additionalEmailAddresses.Add(emailAdded.Email);
    }

    public void RemoveAdditionalEmail(string email)
    {
        if (IsRemoved) return;

        // There is no argument check: a null or unknown email simply records no event.
        if (_additionalEmailAddresses.Contains(email))
        {
            Apply(new CollaboratorAdditionalEmailRemovedV2(Id, UserId, email));
        }
    }

    protected void When(CollaboratorAdditionalEmailRemovedV2 emailRemoved)
    {
        if (_additionalEmailAddresses.Contains(emailRemoved.Email))
        {
            _additionalEmailAddresses.Remove(emailRemoved.Email);
        }
    }

    public void ChangeDisplayName(ICollaboratorDisplayName displayName)
    {
        // Unlike the email methods, which return silently, changing the name of a removed
        // collaborator throws.
        Assert.False<CollaboratorRemoved>(IsRemoved, Id);

        Assert.ArgumentNotNull<ArgumentRequired>(displayName, nameof(displayName));

        AttachDisplayName(displayName);
    }


    public void ChangeEmail(ICanChangeCollaboratorEmail? editor, string? newEmail)
    {
        // Unchanged emails are not recorded, thus avoiding duplicate events
        if (EmailAddress == newEmail)
        {
            return;
        }

        // With a null editor, editor?.UserId is null, and that never equals EditorUserId, so the
        // assertion fails and Id<User>.Unknown is passed to the error.
        Assert.True<CollaboratorEditorRequired>(EditorUserId == editor?.UserId, this, editor?.UserId ?? Id<User>.Unknown);

        // The editor check runs first, so a removed collaborator still throws for a wrong editor
        // but silently ignores the right one.
        if (IsRemoved) return;

        // Clearing an address goes through RemoveEmail, which has its own rule on which
        // collaborators may lose their email.
        Assert.NotEmpty<ArgumentRequired>(newEmail, nameof(newEmail));

        Apply(new CollaboratorEmailChangedV2(Id, UserId, newEmail));
    }

    protected void When(CollaboratorEmailChangedV2 emailChanged)
    {
        EmailAddress = emailChanged.Email;
    }

    public void RemoveEmail(ICanChangeCollaboratorEmail? editor)
    {
        // Removing a missing email is not recorded, thus avoiding duplicate events
        if (EmailAddress == null)
        {
            return;
        }

        Assert.True<CollaboratorEditorRequired>(EditorUserId == editor?.UserId, this, editor?.UserId ?? Id<User>.Unknown);
        // Only a virtual or a removed collaborator may have the email removed.
        Assert.True<InvalidOperation>(IsVirtualUser || IsRemoved, "Requires virtual or removed collaborator");

        Apply(new CollaboratorEmailRemovedV2(Id, UserId));
    }

    protected void When(CollaboratorEmailRemovedV2 emailRemoved)
    {
        EmailAddress = null;
    }

    public void ReplaceByReal(Collaborator realCollaborator)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(realCollaborator, nameof(realCollaborator));
        Assert.False<CollaboratorRemoved>(IsRemoved, Id);

        Assert.True<SameEmailRequired>(realCollaborator.EmailAddress.Equals(EmailAddress, StringComparison.OrdinalIgnoreCase), this, realCollaborator);
        // Together these checks allow only a one-time virtual-to-real link: this collaborator must
        // be virtual and not yet converted, and the target must be real.
        Assert.True<VirtualCollaboratorRequired>(IsVirtualUser, this);
        Assert.False<AlreadyConvertedCollaborator>(HasBeenConvertedToReal, this);
        Assert.False<RealCollaboratorRequired>(realCollaborator.IsVirtualUser, realCollaborator);

        // The event carries both collaborator and user ids; its handler sets
        // HasBeenConvertedToReal and RealCollaboratorId.
        Apply(new CollaboratorConvertedToRealV2(Id, UserId, realCollaborator.Id, realCollaborator.UserId));
    }

    public Collaborator ConvertToReal(Id<Collaborator> realCollaboratorId, User targetUser, ICollaboratorDisplayName displayName, AvatarVariant avatarVariant, Id<User> editorUserId)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(displayName, nameof(displayName));
        Assert.ArgumentNotNull<ArgumentRequired>(targetUser, nameof(targetUser));

        // The new collaborator is non-virtual and copies this one's original display name and
        // email, so the same-email check in ReplaceByReal passes by construction; no creator is
        // given, so no added event is recorded.
        var realCollaborator = new Collaborator(realCollaboratorId,
                                                targetUser.Id,
                                                false,
                                                targetUser.IsVerified,
                                                OriginalDisplayName,
                                                displayName,
                                                EmailAddress,
                                                targetUser.AvatarPath,
                                                avatarVariant,
                                                editorUserId);

        // The new instance is not removed, so each email becomes its own event on it, and
        // duplicate entries collapse into one.
        foreach (var email in AdditionalEmails)
        {
            realCollaborator.AddAdditionalEmail(email);
        }

        // The checks on this collaborator run only after the new one is built; if it is removed,
        // not virtual or already converted, the exception means the new instance is never
        // returned.
        ReplaceByReal(realCollaborator);

        return realCollaborator;
    }

    protected void When(CollaboratorConvertedToRealV2 collaboratorConverted)
    {
        HasBeenConvertedToReal = true;
        RealCollaboratorId = collaboratorConverted.RealCollaboratorId;
    }

    /// <summary>
    ///     This will only take effect for virtual Collaborators!
    /// </summary>
    /// <param name="invitingUserId">User, inviting the collaborator</param>
    /// <param name="language">Language, in which the collaborator should be invited</param>
    /// <returns><c>true</c> if invitation was sent, <c>false</c> otherwise</returns>
    public bool InviteCollaborator(Id<User> invitingUserId, string language)
    {
        if (IsRemoved) return false;

        // Example: a virtual, unconverted collaborator whose email is "  " fails the whitespace
        // test, so the method returns false and records nothing.
        if (!WasInvited && IsVirtualUser && !string.IsNullOrWhiteSpace(EmailAddress) && !HasBeenConvertedToReal)
        {
            // The handler sets WasInvited, so a second call on the same collaborator returns
            // false.
            Apply(new CollaboratorInvitedV3(Id, UserId, invitingUserId, EmailAddress, language));
            return true;
        }

        return false;
    }


    protected void When(CollaboratorInvitedV3 collaboratorInvited)
    {
        WasInvited = true;
    }

    public bool SnoozeInvitationProposal()
    {
        if (IsRemoved) return false;

        // Each call on a virtual collaborator records another event stamped with
        // ApplicationTime.UtcNow; because no state changes, calls are not limited in number.
        if (IsVirtualUser)
        {
            Apply(new CollaboratorInvitationProposalSnoozedV2(Id, UserId, ApplicationTime.UtcNow));

            return true;
        }

        return false;
    }

    protected void When(CollaboratorInvitationProposalSnoozedV2 collaboratorInvitationProposalSnoozed)
    {
        // Do nothing - just record event
    }

    // Collaborator is not removed from the database - the user may still be referenced elsewhere
    public bool MarkAsRemoved()
    {
        if (IsRemoved) return false;

        // The event carries the current DisplayName so the handler can tell whether that name is
        // still attached.
        Apply(new CollaboratorRemovedV1(Id, UserId, DisplayName));

        return true;
    }

    private void When(CollaboratorRemovedV1 collaboratorRemoved)
    {
        // The name is cleared only when it still matches the one captured at removal, which is why
        // Restore attaches a new name.
        if (DisplayName == collaboratorRemoved.DisplayName)
        {
            DisplayName = null;
        }

        IsRemoved = true;
    }

    public bool Delete()
    {
        if (IsDeleted) return false;

        // The return value is ignored: on an already removed collaborator no second removal event
        // is recorded, but deletion still proceeds.
        MarkAsRemoved();

        Apply(new CollaboratorDeletedV1(Id, UserId));

        return true;
    }

    private void When(CollaboratorDeletedV1 collaboratorDeleted)
    {
        IsRemoved = true; // To be on the safe side, we will update the IsRemoved 
        IsDeleted = true;
    }

    public void Restore(ICollaboratorDisplayName displayName)
    {
        // Only removed collaborators are restored; the new name is attached first because removal
        // may have cleared DisplayName, and IsDeleted is left unchanged.
        if (!IsRemoved) return;

        Assert.ArgumentNotNull<ArgumentRequired>(displayName, nameof(displayName));

        AttachDisplayName(displayName);

        Apply(new CollaboratorRestoredV1(Id, UserId, displayName));
    }

    private void When(CollaboratorRestoredV1 collaboratorRestored)
    {
        IsRemoved = false;
    }

    public bool Equals(Collaborator? other)
    {
        if (other is null) return false;

        if (ReferenceEquals(this, other)) return true;

        // Two distinct instances built or replayed from the same events count as equal because
        // only Id is compared.
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;

        if (ReferenceEquals(this, obj)) return true;

        // An exact runtime-type match is required, so an instance of a derived type never equals a
        // plain Collaborator with the same Id.
        if (obj.GetType() != GetType()) return false;

        return Equals((Collaborator)obj);
    }

    public override int GetHashCode()
    {
        // The hash comes from Id alone, which keeps it consistent with Equals.
        return Id.GetHashCode();
    }

    public static bool operator ==(Collaborator? c1, Collaborator? c2)
    {
        // A null left operand is handled here; a null right operand is handled by Equals.
        if (c1 is null)
        {
            if (c2 is null) return true;

            return false;
        }

        return c1.Equals(c2);
    }

    public static bool operator !=(Collaborator? c1, Collaborator? c2)
    {
        return !(c1 == c2);
    }

    /// <summary>
    /// Shared by ChangeDisplayName and Restore; the constructor applies the same event directly.
    /// </summary>
    private void AttachDisplayName(ICollaboratorDisplayName displayName)
    {
        Apply(new CollaboratorDisplayNameAttachedV2(Id, UserId, displayName));
    }

    private void When(CollaboratorMarkedAsNotInitialV1 collaboratorMarkedAsNotInitial)
    {
    }

    private void When(CollaboratorMarkedAsInitialV1 collaboratorMarkedAsInitial)
    {
    }

    public bool IsLinkedUserOwnedBy(Id<User> userId)
    {
        // This compares the editor recorded by EditorAddedV1, not the collaborator's own UserId.
        return EditorUserId == userId;
    }
}
