/*
 * Maintains the CollaboratorViewItem read model from collaborator and user domain events, writing
 * every change through the injected projection writer. Creation initializes a view keyed by the
 * user id. Most later events locate that view with ViewId and a user id taken from the event;
 * display-name changes instead match on collaborator id through the nested specification. Display
 * names are cut to 250 characters by the injected shortener, avatar URLs pass through the avatar
 * proxy, and setting an avatar path or an avatar variant clears the other. Conversion to a real
 * user flags the view and records it in a dictionary that lives as long as the observer instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Avatars;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;
using TaskManager.Domain.Users.Events.UserVerified;
using TaskManager.Domain.Users.Events.UserVerificationReverted;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.EditorAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorCreated;
using TaskManager.Domain.Collaborators.Events.CollaboratorDeleted;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorEmailRemoved;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvitationProposalSnoozed;
using TaskManager.Domain.Collaborators.Events.CollaboratorInvited;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Domain.Users.Events.AvatarPathSet;
using TaskManager.Domain.Users.Events.AvatarVariantSet;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class CollaboratorsEventsObserver :
        UserDomainEventsObserver<CollaboratorsEventsObserver>
    {
        /// <summary>
        /// Length limit passed to the shortener for both OriginalDisplayName and DisplayName.
        /// </summary>
        private const int DisplayNameMaxLength = 250;

        private readonly MaterializedViewProjectionWriter<CollaboratorViewItem> _writer;
        private readonly IAvatarsProxy _avatarsProxy;
        /// <summary>
        /// Filled only by the conversion handler, keyed by the converted view's user id.
        /// </summary>
        private readonly Dictionary<Common.Id<Domain.Users.User>, CollaboratorViewItem> _viewsToRemoveFromIndex;
        private readonly IShortenString _shortener;
        private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

        public CollaboratorsEventsObserver(
            MaterializedViewProjectionWriter<CollaboratorViewItem> writer,
            UserProfile profile,
            IAvatarsProxy avatarsProxy,
            IShortenString shortener,
            ICreateMaterializedViewChangeSource changeSourceFactory
            ) : base(profile)
        {
            _writer = writer;
            _avatarsProxy = avatarsProxy;
            _shortener = shortener;
            _changeSourceFactory = changeSourceFactory;
            // Created empty for each observer instance, so its contents last only as long as that
            // instance.
            _viewsToRemoveFromIndex = new Dictionary<Common.Id<Domain.Users.User>, CollaboratorViewItem>();
        }

        public void When(CollaboratorCreatedV7 collaboratorCreated)
        {
            _writer.Initialize(
                CollaboratorViewItems.By.ViewId(collaboratorCreated.UserId),
                (view, e) =>
                {
                    view.AvatarPath = _avatarsProxy.RewriteUrl(e.AvatarPath);
                    view.CollaboratorId = e.Id.Value;
                    // Only the original name is set here. DisplayName and ShortName arrive with
                    // the later display-name events.
                    view.OriginalDisplayName = _shortener.ShortenString(e.OriginalDisplayName, DisplayNameMaxLength);
                    view.EmailAddress = e.EmailAddress;
                    view.UserId = e.UserId.Value;
                    view.IsVirtualUser = e.IsVirtualUser;
                    view.AvatarVariant = e.AvatarVariant;
                    // Always starts false; only the conversion handler sets it true.
                    view.IsConverted = false;
                    view.IsVerified = e.IsVerified;
                },
                collaboratorCreated);
        }

        public void When(EditorAddedV1 editorAdded)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(editorAdded.CollaboratorUserId),
                (view, e) =>
                {
                    view.EditorUserId = e.EditorUserId.Value;
                },
                editorAdded);
        }

        public void When(CollaboratorDisplayNameChangedV3 displayNameChanged)
        {
            // Uses the private specification, because this event carries a collaborator id rather
            // than a user id.
            _writer.Update(
                new CollaboratorByCollaboratorId(displayNameChanged.CollaboratorId),
                (view, e) =>
                {
                    view.DisplayName = _shortener.ShortenString(e.DisplayName, DisplayNameMaxLength);
                    // When the event has no short name, a fresh GUID string is stored, so
                    // ShortName is never null after this handler. Each such event produces a
                    // different value.
                    view.ShortName = e.ShortName ?? Guid.NewGuid().ToString();
                },
                displayNameChanged);
        }

        public void When(CollaboratorDisplayNameAttachedV2 displayNameAttached)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(displayNameAttached.CollaboratorUserId),
                (view, e) =>
                {
                    view.DisplayName = _shortener.ShortenString(e.DisplayName.DisplayName, DisplayNameMaxLength);
                    // The attach handler copies ShortName as given, without the GUID fallback used
                    // for name changes.
                    view.ShortName = e.DisplayName.ShortName;
                },
                displayNameAttached);
        }

        public void Revert(CollaboratorCreatedV7 collaboratorCreated)
        {
            _writer.Remove(CollaboratorViewItems.By.ViewId(collaboratorCreated.UserId), collaboratorCreated);
        }

        public void When(CollaboratorAdditionalEmailAddedV2 additionalEmailAdded)
        {
            // A null email returns before the writer is called, so no update is recorded for that
            // event.
            if (additionalEmailAdded.Email is null)
            {
                return;
            }

            _writer.Update(
                CollaboratorViewItems.By.ViewId(additionalEmailAdded.UserId),
                (v, e) =>
                {
                    var newEmail = e.Email;
                    const StringComparison emailComparer = StringComparison.OrdinalIgnoreCase;

                    if (!v.AdditionalEmails.Any(email => email.Equals(newEmail, emailComparer)))
                    {
                        v.AdditionalEmails.Add(e.Email!);
                    }
                },
                additionalEmailAdded);
        }

        public void When(CollaboratorAdditionalEmailRemovedV2 additionalEmailRemoved)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(additionalEmailRemoved.UserId),
                (v, e) =>
                {
                    // Removal uses the collection's own Remove, without the case-insensitive
                    // comparison applied when adding.
                    v.AdditionalEmails.Remove(e.Email);
                },
                additionalEmailRemoved);
        }

        public void When(CollaboratorEmailChangedV2 emailChanged)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(emailChanged.UserId),
                (v, e) =>
                {
                    v.EmailAddress = e.Email;
                },
                emailChanged);
        }

        public void When(CollaboratorEmailRemovedV2 emailRemoved)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(emailRemoved.UserId),
                (v, e) =>
                {
                    // Clears only the primary address; AdditionalEmails is left as it is.
                    v.EmailAddress = null;
                },
                emailRemoved);
        }

        public void When(AvatarPathSetV1 avatarPathSet)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(avatarPathSet.Id),
                (v, e) =>
                {
                    v.AvatarPath = _avatarsProxy.RewriteUrl(e.AvatarPath);
                    // A path and a variant are kept mutually exclusive. Setting the path clears
                    // the variant, and the variant handler below does the reverse.
                    v.AvatarVariant = null;
                },
                avatarPathSet);
        }

        public void When(AvatarVariantSetV1 avatarVariantSet)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(avatarVariantSet.UserId),
                (v, e) =>
                {
                    v.AvatarVariant = e.AvatarVariant;
                    v.AvatarPath = null;
                },
                avatarVariantSet);
        }

        public void When(CollaboratorConvertedToRealV2 collaboratorConvertedToReal)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorConvertedToReal.OriginalUserId),
                (v, e) =>
                {
                    v.IsConverted = true;
                    // TryAdd ignores a second conversion for the same user id and keeps the first
                    // view recorded.
                    _viewsToRemoveFromIndex.TryAdd(v.UserId, v);
                },
                collaboratorConvertedToReal);
        }

        public void When(UserVerifiedV1 userVerified)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(userVerified.Id),
                (v, e) => v.IsVerified = true,
                userVerified);
        }

        public void When(UserVerificationRevertedV1 userVerificationReverted)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(userVerificationReverted.Id),
                (v, e) => v.IsVerified = false,
                userVerificationReverted);
        }

        public void When(CollaboratorInvitedV3 collaboratorInvited)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorInvited.CollaboratorUserId),
                (v, e) => v.WasInvited = true,
                collaboratorInvited);
        }

        public void When(CollaboratorInvitationProposalSnoozedV2 collaboratorInvitationProposalSnoozed)
        {
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorInvitationProposalSnoozed.CollaboratorUserId),
                (view, e) => view.InvitationProposalSnoozedAt = e.SnoozedAt,
                collaboratorInvitationProposalSnoozed);
        }

        public void When(CollaboratorRemovedV1 collaboratorRemoved)
        {
            // As with deletion, the change is applied through a one-argument lambda with an
            // external change source instead of the event.
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorRemoved.UserId),
                view => { view.IsRemoved = true; },
                _changeSourceFactory.CreateExternalChangeSource());
        }

        public void When(CollaboratorRestoredV1 collaboratorRestored)
        {
            // Clears only IsRemoved; an IsDeleted flag set by the deletion handler stays set.
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorRestored.UserId),
                (view, e) => { view.IsRemoved = false; },
                collaboratorRestored);
        }

        public void When(CollaboratorDeletedV1 collaboratorDeleted)
        {
            // Sets IsDeleted, a separate flag from IsRemoved, and no handler here clears it.
            _writer.Update(
                CollaboratorViewItems.By.ViewId(collaboratorDeleted.UserId),
                view => { view.IsDeleted = true; },
                _changeSourceFactory.CreateExternalChangeSource());
        }

        /// <summary>
        /// Matches the single view whose CollaboratorId equals the given id's Value, for lookups
        /// where the event has no user id.
        /// </summary>
        private class CollaboratorByCollaboratorId : IViewSpecification<CollaboratorViewItem>
        {
            private readonly Common.Id<Domain.Collaborators.Collaborator> _collaboratorId;

            public CollaboratorByCollaboratorId(Common.Id<Domain.Collaborators.Collaborator> collaboratorId)
            {
                _collaboratorId = collaboratorId;
            }

            public System.Linq.Expressions.Expression<Func<CollaboratorViewItem, bool>> Expression
                => x => x.CollaboratorId == _collaboratorId.Value;

            /// <summary>
            /// Compiles the expression again on every access of Filter.
            /// </summary>
            public Func<CollaboratorViewItem, bool> Filter => Expression.Compile();
        }
    }
}
