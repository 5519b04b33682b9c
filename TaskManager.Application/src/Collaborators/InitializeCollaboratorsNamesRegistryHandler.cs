/*
 * Fills the scoped user's names registry with display names for collaborators who have none
 * registered yet. Each user id in the command is matched against all stored collaborators. A name
 * is created from the supplied text only when the registry lacks one and a collaborator exists.
 * Collaborators whose name changes are collected, then saved after the registry.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class InitializeCollaboratorsNamesRegistryHandler : IHandleCommand<InitializeCollaboratorsNamesRegistry>
    {
        private readonly ICollaboratorsRepository _collaborators;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly IBuildShortName _shortNameBuilder;
        private readonly IBuildCollaboratorAlias _aliasBuilder;
        private readonly UserProfile _userScope;

        public InitializeCollaboratorsNamesRegistryHandler(ICollaboratorsRepository collaborators, ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries, IBuildShortName shortNameBuilder, IBuildCollaboratorAlias aliasBuilder, UserProfile userScope)
        {
            _collaborators = collaborators;
            _shortNameBuilder = shortNameBuilder;
            _aliasBuilder = aliasBuilder;
            _userScope = userScope;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        }

        public void Handle(InitializeCollaboratorsNamesRegistry command)
        {
            // ToDictionary throws on duplicate keys, so this needs at most one stored collaborator
            // per user id.
            var collaboratorsByUserId = _collaborators.GetAll().ToDictionary(x => x.UserId, x => x);
            var registry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);

            // Sized to all collaborators, which bounds the number of updates because each update
            // is a distinct dictionary entry.
            var updatedCollaborators = new List<Collaborator>(collaboratorsByUserId.Count);
            foreach (var collaboratorName in command.CollaboratorsNames)
            {
                var userId = collaboratorName.Key;
                var displayName = registry.GetCollaboratorDisplayName(userId);
                // Users already in the registry, or without a collaborator record, are skipped
                // untouched.
                if (displayName == null && collaboratorsByUserId.TryGetValue(collaboratorName.Key, out var collaborator))
                {
                    displayName = registry.CreateCollaboratorDisplayName(userId, collaboratorName.Value, _aliasBuilder, _shortNameBuilder);
                    // Only a name that differs from the current one marks the collaborator for
                    // saving.
                    if (displayName != collaborator.DisplayName)
                    {
                        collaborator.ChangeDisplayName(displayName);
                        updatedCollaborators.Add(collaborator);
                    }
                }
            }
            // The registry is saved even when no entry was added.
            _collaboratorsNamesRegistries.Save(registry, command);
            foreach (var updatedCollaborator in updatedCollaborators)
            {
                _collaborators.Save(updatedCollaborator, command);
            }
        }
    }
}
