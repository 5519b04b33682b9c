/*
 * Adds a collaborator to an existing workgroup for both versions of the add-coworker command. The
 * two public Handle overloads differ only in where the virtual-member flag comes from, then share
 * one private path. That path loads the workgroup and the current user's names registry and
 * creates or restores the collaborator through IssueCollaboratorsService. It then creates the
 * linked virtual user when the editor owns it, and finally saves each aggregate that recorded
 * events, always passing the command itself to Save.
 */
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.Users;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class AddWorkgroupCoworkerHandler :
        IHandleCommand<AddWorkgroupCoworker>,
        IHandleCommand<AddWorkgroupCoworkerV2>
    {
        private readonly IWorkgroupsRepository _workgroups;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly IssueCollaboratorsService _issueCollaborators;
        private readonly UserProfile _userScope;
        private readonly IUsersRepository _users;
        private readonly VirtualUsersService _virtualUsers;

        public AddWorkgroupCoworkerHandler(
            IWorkgroupsRepository workgroups,
            ICollaboratorsRepository collaborators,
            ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
            IssueCollaboratorsService issueCollaborators,
            UserProfile userScope,
            IUsersRepository users,
            VirtualUsersService virtualUsers
        )
        {
            _workgroups = workgroups;
            _collaborators = collaborators;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _issueCollaborators = issueCollaborators;
            _userScope = userScope;
            _users = users;
            _virtualUsers = virtualUsers;
        }

        public void Handle(AddWorkgroupCoworker command)
        {
            // Version 1 commands carry no virtual flag, so it is derived from the member id via
            // DetermineIsVirtual and passed on as memberIsVirtual.
            var linkedUserExists = _issueCollaborators.DetermineIsVirtual(command.MemberId);
            this.Handle(command, linkedUserExists);
        }

        public void Handle(AddWorkgroupCoworkerV2 command)
        {
            // Version 2 uses the flag supplied in the command as is.
            this.Handle(command, command.MemberIsVirtual);
        }

        private void Handle(IAddWorkgroupCoworkerCommand command, bool memberIsVirtual)
        {
            var workgroup = _workgroups.GetById(command.WorkgroupId);
            // A missing workgroup aborts before anything else is loaded or saved.
            if (workgroup == null)
            {
                throw new InvalidOperation($"Workgroup {command.WorkgroupId} doest not exist");
            }

            // The registry is looked up for the profile's UserId, not for the command's EditorId.
            var collaboratorsNamesRegistry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
            var collaborator = _collaborators.GetByUserId(command.MemberId);

            // Only null maps to no variant; any other string, even an empty one, is wrapped in an
            // AvatarVariant.
            AvatarVariant avatarVariant = command.MemberAvatarVariant != null
                ? new AvatarVariant(command.MemberAvatarVariant)
                : null;
            
            // The returned collaborator replaces the looked-up one. The registry is passed in and
            // is saved below whenever it has gained events.
            collaborator = _issueCollaborators.CreateOrRestoreCollaborator(
                command.EditorId,
                collaborator,
                new IssueCollaboratorsService.CollaboratorCreationData()
                {
                    UserId = command.MemberId,
                    OriginalDisplayName = command.MemberOriginalDisplayName,
                    RequestedDisplayName = command.MemberDisplayName,
                    Email = command.MemberEmailAddress,
                    AvatarPath = command.MemberAvatarPath,
                    AvatarVariant = avatarVariant,
                    IsVirtual = memberIsVirtual,
                },
                collaboratorsNamesRegistry
            );

            // A virtual user is fetched or created only for a virtual collaborator whose linked
            // user the editor owns. That user is saved only when this step produced mutating
            // events.
            if (collaborator.IsVirtualUser && collaborator.IsLinkedUserOwnedBy(command.EditorId)) {
                var user = _virtualUsers.GetOrCreate(command.MemberId, command.MemberDisplayName, command.MemberEmailAddress, avatarVariant);
                if (user.MutatingEvents.Any()) {
                    _users.Save(user, command);
                }
            }

            // Saves follow a fixed order: user, collaborator, registry, then workgroup. Each
            // happens only if that aggregate has pending mutating events.
            if (collaborator != null && collaborator.MutatingEvents.Any())
            {
                _collaborators.Save(collaborator, command);
            }

            if (collaboratorsNamesRegistry.MutatingEvents.Any())
            {
                _collaboratorsNamesRegistries.Save(collaboratorsNamesRegistry, command);
            }

            // AddMember's result decides whether the workgroup is saved; false skips the save.
            if (workgroup.AddMember(command.EditorId, collaborator))
            {
                _workgroups.Save(workgroup, command);
            }
        }
    }
}
