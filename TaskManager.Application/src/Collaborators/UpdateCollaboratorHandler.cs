/*
 * Applies an edit to a collaborator in the current user's collection. The display name goes
 * through the names registry. The main email is set on the collaborator and, for a virtual user,
 * on the underlying user record too. Additional emails are applied as set differences. When the
 * edited collaborator is the current user, that user's own record is renamed as well. The registry
 * is saved only on a name change, the collaborator always, and the user records when touched.
 */
using System.Linq;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class UpdateCollaboratorHandler : IHandleCommand<UpdateCollaborator>
    {
        /// <summary>
        /// Role passed to email changes; it exposes the current user's id as a typed id, and
        /// through the explicit member as a string.
        /// </summary>
        private class CollaboratorEditorRole : ICanChangeCollaboratorEmail, ICanChangeUserEmail
        {
            public CollaboratorEditorRole(Id<User> userId)
            {
                UserId = userId;
            }

            public Id<User> UserId { get; }

            string ICanChangeUserEmail.UserId => UserId;
        }

        private readonly ICollaboratorsRepository _collaborators;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly IBuildShortName _shortNameBuilder;
        private readonly UserProfile _currentUserProfile;
        private readonly IUsersRepository _users;
        private readonly IBuildCollaboratorAlias _aliasBuilder;

        public UpdateCollaboratorHandler(
            ICollaboratorsRepository collaborators, 
            ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries, 
            IBuildShortName shortNameBuilder, 
            UserProfile currentUserProfile, 
            IUsersRepository users,
            IBuildCollaboratorAlias aliasBuilder)
        {
            _collaborators = collaborators;
            _shortNameBuilder = shortNameBuilder;
            _currentUserProfile = currentUserProfile;
            _users = users;
            _aliasBuilder = aliasBuilder;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        }

        public void Handle(UpdateCollaborator command)
        {
            var userId = command.UserId;
            var collaborator = _collaborators.GetByUserId(userId);
            if (collaborator == null)
            {
                return;
            }
            // Only a virtual user's record is loaded, so only such users get the email mirrored
            // onto them.
            var collaboratedUser = collaborator.IsVirtualUser ? _users.GetById(collaborator.UserId) : null;
            var collaboratorEditor = new CollaboratorEditorRole(_currentUserProfile.UserId);
            
            var registry = _collaboratorsNamesRegistries.GetForUser(_currentUserProfile.UserId);
            // The registry gets the old and the requested names and returns the name to use; if
            // that equals the old one, nothing is saved or changed.
            var displayName = registry.UpdateDisplayName(
                userId, 
                collaborator.DisplayName, 
                command.DisplayName, 
                _aliasBuilder, 
                _shortNameBuilder);
            if (displayName != collaborator.DisplayName)
            {
                _collaboratorsNamesRegistries.Save(registry, command);
                collaborator.ChangeDisplayName(displayName);
            }

            // Editing oneself also renames the user record, using the display and short names from
            // the registry result.
            if (_currentUserProfile.UserId == collaborator.UserId)
                {
                var editor = _users.GetById(_currentUserProfile.UserId);
                if (editor.ChangeDisplayName(displayName.DisplayName, displayName.ShortName))
                {
                    _users.Save(editor, command);
                }
            }
            
            // An email that is empty or only whitespace removes the address instead of setting it.
            if (string.IsNullOrWhiteSpace(command.Email))
            {
                collaborator.RemoveEmail(collaboratorEditor);
                collaboratedUser?.RemoveEmailAddress(collaboratorEditor);
            }
            else
            {
                collaborator.ChangeEmail(collaboratorEditor, command.Email);
                collaboratedUser?.ChangeEmailAddress(collaboratorEditor, command.Email);
            }
            // Both differences are taken with ToList before any change, so the edits below do not
            // affect them, and Except yields distinct values. With current {a,b} and requested
            // {b,c}, c is added and a is removed.
            var additionalEmailsAdded = command.AdditionalEmails.Except(collaborator.AdditionalEmails).ToList();
            var additionalEmailsRemoved = collaborator.AdditionalEmails.Except(command.AdditionalEmails).ToList();
            foreach (var additionalEmail in additionalEmailsAdded)
            {
                collaborator.AddAdditionalEmail(additionalEmail);
            }
            foreach (var otherEmail in additionalEmailsRemoved)
            {
                collaborator.RemoveAdditionalEmail(otherEmail);
            }
            _collaborators.Save(collaborator, command);
            if (collaboratedUser != null)
            {
                _users.Save(collaboratedUser, command);
            }
        }
    }
}
