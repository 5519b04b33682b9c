/*
 * Event-sourced user aggregate. Each public change checks its rules against current state and then
 * applies a domain event, and the private When method for that event type is the only place where
 * state changes. A user is real when its owner id equals its own id, which requires an account id;
 * otherwise it is virtual and owned by another user. Most mutators return false or do nothing when
 * the requested value is already current, so no redundant events are stored. Devices, known
 * languages and the install-instruction flags live only in private fields that the handlers fill.
 */
using System.Globalization;
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions;
using TaskManager.Common.Language;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Users.Events;
using TaskManager.Domain.Users.Events.AvatarBackgroundColorSet;
using TaskManager.Domain.Users.Events.AvatarPathSet;
using TaskManager.Domain.Users.Events.AvatarVariantSet;
using TaskManager.Domain.Users.Events.EmailAddressChanged;
using TaskManager.Domain.Users.Events.EmailConfirmationReminderDismissed;
using TaskManager.Domain.Users.Events.UserCreated;
using TaskManager.Domain.Users.Events.UserKnownLanguageSaved;
using TaskManager.Domain.Users.Events.UserTimeZoneSet;
using TaskManager.Domain.Users.Events.UserVerificationReverted;
using TaskManager.Domain.Users.Events.UserVerified;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Users
{
    public class User : EventSourcedEntity<User>, IAggregateRoot
    {
        public override Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public long? AccountId { get; protected set; }

        public string DisplayName { get; protected set; }

        public string EmailAddress { get; protected set; }

        public string ShortName { get; protected set; }

        public string AvatarPath { get; protected set; }

        public AvatarVariant AvatarVariant { get; protected set; }

        /// <summary>
        /// Virtual means the user belongs to another user, so its owner id differs from its own id;
        /// real users own themselves.
        /// </summary>
        public bool IsVirtual => OwnerId != Id;

        public bool IsVerified { get; protected set; }

        public string TimeZone { get; protected set; }

        public bool IsRemoved { get; protected set; }

        /// <summary>
        /// Private, and read only in SetAlias to skip setting an alias equal to the current one.
        /// </summary>
        private UserAlias Alias { get; set; }

        /// <summary>
        /// Maps each device category seen for the user to its set of client types; only the
        /// UserDeviceInfoSavedV1 handler fills it.
        /// </summary>
        private Dictionary<DeviceCategory, HashSet<ClientType>> _devices = [];

        /// <summary>
        /// Every language name from UserKnownLanguageSavedV1. SaveKnownLanguage uses it with
        /// _lastLanguageUsed to skip repeat saves; the default comparer is case-sensitive.
        /// </summary>
        private readonly HashSet<string> _userKnownLanguages = [];

        private bool _mobileInstallInstructionsRequested;

        private bool _desktopInstallInstructionsRequested;

        /// <summary>
        /// The language with the latest LastUsed so far. Starting at DateTime.MinValue lets the
        /// first saved language with any later time replace it.
        /// </summary>
        private (string Language, DateTime LastUsed) _lastLanguageUsed = (string.Empty, DateTime.MinValue);

        /// <summary>
        /// Rebuilds a user from stored events and the stream version; all the work is in the base
        /// class and the When handlers.
        /// </summary>
        public User(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
        {
        }

        /// <summary>
        /// Creates a new user by applying events in this order: creation, then the known language
        /// if one is given, then the avatar variant, then the alias. The checks first require an
        /// id, a non-empty email whenever there is an account, and an account exactly when the user
        /// owns itself.
        /// </summary>
        protected User(
            Id<User> id,
            Id<User> ownerId,
            string shortName,
            string displayName,
            string emailAddress,
            string avatarPath,
            long? accountId,
            UserAlias? alias,
            AvatarVariant? avatarVariant,
            string? knownLanguage
        )
        {
            Assert.ArgumentNotNull(id);
            Assert.True(accountId == null || !string.IsNullOrEmpty(emailAddress), nameof(emailAddress));
            // Reads as (id == ownerId) == (accountId != null), so a real user must have an account
            // and a virtual user must not. E.g. id 5, owner 5 and account null gives true ==
            // false, which throws.
            Assert.True<InvalidOperation>(id == ownerId == (accountId != null), "Virtual user cannot have account");
            // Only a real user's language is validated; for a virtual user the call returns at
            // once, and CreateVirtual passes null anyway.
            AssertUserKnownLanguage.Valid(knownLanguage, id, ownerId);

            Apply(new UserCreatedV2(id, ownerId, shortName, displayName, emailAddress, avatarPath, accountId, knownLanguage));

            if (!string.IsNullOrEmpty(knownLanguage))
            {
                // Stored under the owner id, which equals Id for a real user. Unlike
                // SaveKnownLanguage, it stores the language as given rather than as the culture's
                // normalized name.
                Apply(new UserKnownLanguageSavedV1(ownerId, knownLanguage, ApplicationTime.UtcNow));
            }

            // With the factories the avatar path is null here, so a null variant records no event
            // and any other variant records AvatarVariantSetV1.
            SetAvatarVariant(avatarVariant);

            if (alias != null)
            {
                SetAlias(alias);
            }
        }

        /// <summary>
        /// Copies the creation data; KnownLanguage is left to the separate language event.
        /// </summary>
        private void When(UserCreatedV2 userCreated)
        {
            Id = userCreated.Id;
            OwnerId = userCreated.OwnerId;
            DisplayName = userCreated.DisplayName;
            EmailAddress = userCreated.EmailAddress;
            ShortName = userCreated.ShortName;
            AvatarPath = userCreated.AvatarPath;
            AccountId = userCreated.AccountId;
        }

        /// <summary>
        /// Virtual user with no account, avatar path, alias or known language; the email may be
        /// null.
        /// </summary>
        public static User CreateVirtual(
            Id<User> userId,
            Id<User> ownerUserId,
            string shortName,
            string displayName,
            string? email,
            AvatarVariant? avatarVariant
        ) => new(userId, ownerUserId, shortName, displayName, email, null, null, null, avatarVariant, null);

        /// <summary>
        /// Real user whose owner id is its own id. It needs an account id, so the constructor also
        /// demands a non-empty email.
        /// </summary>
        public static User CreateReal(
            Id<User> userId,
            string shortName,
            string displayName,
            string email,
            long accountId,
            AvatarVariant? avatarVariant,
            string? knownLanguage
        ) => new(userId, userId, shortName, displayName, email, null, accountId, null, avatarVariant, knownLanguage);

        /// <summary>
        /// Only a real user may set an avatar path, and only for a collaborator who is that user;
        /// any other collaborator is ignored and no event is recorded.
        /// </summary>
        public void SetAvatarPath(Collaborator collaborator, string avatarPath)
        {
            Assert.ArgumentNotNull(collaborator);
            Assert.True<InvalidOperation>(Id == OwnerId, "Can set only own avatar");

            if (collaborator.UserId != Id)
                return;

            Apply(new AvatarPathSetV1(Id, OwnerId, avatarPath));
        }

        /// <summary>
        /// Setting a path clears the variant and AvatarVariantSetV1 does the reverse, so after
        /// either event at most one of the two is set.
        /// </summary>
        private void When(AvatarPathSetV1 pathSet)
        {
            AvatarPath = pathSet.AvatarPath;
            AvatarVariant = null;
        }

        public bool SetAvatarVariant(AvatarVariant? avatarVariant)
        {
            // Skips only when the variant is unchanged and no path is set. If a path is set, even
            // the same variant is applied again so that the path gets cleared.
            if (AvatarVariant == avatarVariant && AvatarPath == null)
            {
                return false;
            }

            Apply(new AvatarVariantSetV1(OwnerId, Id, avatarVariant));

            return true;
        }

        private void When(AvatarVariantSetV1 avatarVariantSet)
        {
            AvatarVariant = avatarVariantSet.AvatarVariant;
            AvatarPath = null;
        }

        /// <summary>
        /// No state is kept for this event, so replaying it has no effect.
        /// </summary>
        private void When(AvatarBackgroundColorSetV1 avatarBackgroundColorSet)
        {
        }

        public void SetVerified()
        {
            if (IsVerified)
                return;

            Apply(new UserVerifiedV1(Id, OwnerId, EmailAddress));
        }

        public void When(UserVerifiedV1 userVerified)
        {
            IsVerified = true;
        }

        /// <summary>
        /// Applies the event on every call, with no check for an earlier dismissal.
        /// </summary>
        public void DismissEmailConfirmationRemider()
        {
            Apply(new EmailConfirmationReminderDismissedV1(Id, OwnerId));
        }

        private void When(EmailConfirmationReminderDismissedV1 emailConfirmationReminderDismissed)
        {
        }

        /// <summary>
        /// Only a real user may rename itself. Only the display name decides whether anything
        /// changes: a new short name sent with the same display name is dropped, and false is
        /// returned.
        /// </summary>
        public bool ChangeDisplayName(string displayName, string shortName)
        {
            if (Id != OwnerId)
            {
                throw new CanChangeOnlyOwnDisplayName();
            }

            if (displayName == DisplayName)
            {
                return false;
            }

            // The old values come from current state before the handler overwrites them.
            Apply(new DisplayNameChangedV1(Id, OwnerId, DisplayName, displayName, ShortName, shortName));

            return true;
        }

        private void When(DisplayNameChangedV1 displayNameChanged)
        {
            DisplayName = displayNameChanged.NewDisplayName;
            ShortName = displayNameChanged.NewShortName;
        }

        /// <summary>
        /// Removing an address is a change to null, so it gets the same editor check and the same
        /// verification revert.
        /// </summary>
        public void RemoveEmailAddress(ICanChangeUserEmail editor) => ChangeEmailAddress(editor, null);

        public void ChangeEmailAddress(ICanChangeUserEmail editor, string? emailAddress)
        {
            // When an editor is given it must own this user; a null editor passes. E.g. a virtual
            // user owned by user 7 may be edited by editor 7 but not by editor 8.
            Assert.True<UserEditorRequired>(editor == null || OwnerId == (Id<User>)editor.UserId, Id, editor?.UserId);

            // Equal addresses record nothing, including null to null.
            if (emailAddress == EmailAddress)
            {
                return;
            }

            Apply(new EmailAddressChangedV1(Id, OwnerId, EmailAddress, emailAddress, IsVirtual, editor?.UserId));

            // After any real change of address a verified user becomes unverified, so a later
            // SetVerified records a new verification.
            if (IsVerified)
            {
                Apply(new UserVerificationRevertedV1(Id, OwnerId, emailAddress));
            }
        }

        private void When(EmailAddressChangedV1 emailAddressChanged)
        {
            EmailAddress = emailAddressChanged.NewEmailAddress;
        }

        /// <summary>
        /// Skips only when the language was saved before and is also the latest used, compared
        /// without case. Otherwise it validates and saves the culture's normalized name with the
        /// given time. E.g. saving "en-us" when "en-US" is stored: the case-sensitive set lookup
        /// misses, so "en-US" is saved again.
        /// </summary>
        public void SaveKnownLanguage(string language, DateTime lastUsed)
        {
            if (_userKnownLanguages.Contains(language) && string.Compare(_lastLanguageUsed.Language, language, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            // For a virtual user this returns at once, but GetCultureInfo below still runs on the
            // language.
            AssertUserKnownLanguage.Valid(language, Id, OwnerId);

            var culture = CultureInfo.GetCultureInfo(language);

            Apply(new UserKnownLanguageSavedV1(Id, culture.Name, lastUsed));
        }

        /// <summary>
        /// The set keeps every language ever saved. The latest-used entry only moves forward in
        /// time, so an older LastUsed adds the language without making it current.
        /// </summary>
        private void When(UserKnownLanguageSavedV1 saveUserLanguage)
        {
            _userKnownLanguages.Add(saveUserLanguage.Language);

            // E.g. current is ("de-DE", 10:00): saving ("fr-FR", 09:00) keeps de-DE, and saving it
            // at 11:00 switches to fr-FR. An equal time keeps the earlier language.
            if (_lastLanguageUsed.LastUsed < saveUserLanguage.LastUsed)
            {
                _lastLanguageUsed = (saveUserLanguage.Language, saveUserLanguage.LastUsed);
            }
        }

        private void When(UserVerificationRevertedV1 userVerificationReverted)
        {
            IsVerified = false;
        }

        /// <summary>
        /// Validation runs before the equality check, so for a real user an invalid name throws
        /// even if it equals the stored value. Virtual users skip validation and may store any
        /// string.
        /// </summary>
        public bool SetTimeZone(string newTimeZoneId)
        {
            AssertUserTimeZone.Valid(newTimeZoneId, Id, OwnerId);

            if (TimeZone == newTimeZoneId)
            {
                return false;
            }

            Apply(new UserTimeZoneSetV1(Id, newTimeZoneId));

            return true;
        }

        private void When(UserTimeZoneSetV1 userTimezoneSet)
        {
            TimeZone = userTimezoneSet.TimeZone;
        }

        public bool SaveUserDeviceInfo(DeviceCategory category, ClientType client)
        {
            // A category and client pair that is already recorded returns false with no event.
            if (_devices.TryGetValue(category, out var clients) && clients.Contains(client))
            {
                return false;
            }

            Apply(new UserDeviceInfoSavedV1(Id, category, client));

            return true;
        }

        /// <summary>
        /// Repeated pairs are ignored and a new category starts a one-element set, so each pair is
        /// stored once even if replayed twice.
        /// </summary>
        private void When(UserDeviceInfoSavedV1 @event)
        {
            if (_devices.TryGetValue(@event.Category, out var clients))
            {
                if (clients.Contains(@event.Client))
                {
                    return;
                }

                clients.Add(@event.Client);
                return;
            }

            _devices[@event.Category] = [@event.Client];
        }

        /// <summary>
        /// Returns true only on the first request; later calls return false with no event.
        /// </summary>
        public bool RequestMobileInstallInstructions()
        {
            if (_mobileInstallInstructionsRequested)
            {
                return false;
            }

            Apply(new MobileInstallInstructionsRequestedV1(Id));

            return true;
        }

        private void When(MobileInstallInstructionsRequestedV1 _)
        {
            _mobileInstallInstructionsRequested = true;
        }

        /// <summary>
        /// Returns true only on the first request; later calls return false with no event.
        /// </summary>
        public bool RequestDesktopInstallInstructions()
        {
            if (_desktopInstallInstructionsRequested)
            {
                return false;
            }

            Apply(new DesktopInstallInstructionsRequestedV1(Id));

            return true;
        }

        private void When(DesktopInstallInstructionsRequestedV1 _)
        {
            _desktopInstallInstructionsRequested = true;
        }

        /// <summary>
        /// Needs a remover with a non-null RemoverId. A user that is already removed records
        /// nothing.
        /// </summary>
        public void MarkRemoved(ICanRemoveUser userRemover)
        {
            // The null-conditional makes a null remover fail this check too.
            Assert.True(userRemover?.RemoverId != null, "removerId");

            if (IsRemoved)
                return;

            Apply(new UserRemovedV1(Id, userRemover.RemoverId));
        }

        private void When(UserRemovedV1 userRemoved)
        {
            IsRemoved = true;
        }

        /// <summary>
        /// An alias equal by value to the current one records nothing.
        /// </summary>
        public void SetAlias(UserAlias newAlias)
        {
            Assert.ArgumentNotNull(newAlias);
            Assert.True(newAlias != null, "newAlias");

            if (newAlias == Alias)
                return;

            Apply(new UserAliasSetV1(Id, newAlias));
        }

        private void When(UserAliasSetV1 userAliasSet)
        {
            Alias = userAliasSet.Alias;
        }

        /// <summary>
        /// Applies the event on every call, even if the feature is already on. Neither handler
        /// keeps a flag, so the aggregate cannot tell the current setting.
        /// </summary>
        public void EnableAiIssueEmojis()
        {
            Apply(new AiIssueEmojiFeatureEnabledV1(Id));
        }

        private void When(AiIssueEmojiFeatureEnabledV1 aiIssueEmojiFeatureEnabled)
        {
        }

        public void DisableAiIssueEmojis()
        {
            Apply(new AiIssueEmojiFeatureDisabledV1(Id));
        }

        private void When(AiIssueEmojiFeatureDisabledV1 aiIssueEmojiFeatureDisabled)
        {
        }
    }
}
