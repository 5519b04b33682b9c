/*
 * Makes a user the requester of an issue for three command types: the two older ones work out from
 * the user id whether the new requester is virtual, while ChangeRequesterV2 supplies that flag.
 * All three go through SetRequester, which creates or restores the new requester's collaborator
 * record and saves the virtual user, collaborator and names registry only when they changed. It
 * then checks workgroup membership, changes the requester on the issue and logs it in the activity
 * stream. When editors name themselves, the issue also moves to its next lifecycle stage and issue
 * lists are updated; project issue data is synchronized at the end.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ChangeRequesterHandler : IHandleCommand<InviteRequester>,
                                          IHandleCommand<ChangeRequester>,
                                          IHandleCommand<ChangeRequesterV2>
    {
        private readonly IIssuesRepository _issues;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        /// <summary>
        /// Its UserId selects the names registry, so the registry belongs to this scoped profile
        /// rather than to command.EditorId.
        /// </summary>
        private readonly UserProfile _userScope;
        private readonly IssueCollaboratorsService _issueCollaborators;
        private readonly IUserRolesRepository _userRoles;
        private readonly IIssueActivityStreamRepository _activityStreams;
        private readonly IWorkgroupsRepository _workgroups;
        private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
        private readonly ISynchronizeProjectIssueData _projectIssueDataService;
        private readonly IssueListsAssignationService _issueListsAssignationService;
        private readonly IUsersRepository _users;
        private readonly VirtualUsersService _virtualUsers;

        public ChangeRequesterHandler(
            IIssuesRepository issues,
            ICollaboratorsRepository collaborators,
            ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
            UserProfile userScope,
            IssueCollaboratorsService issueCollaborators,
            IUserRolesRepository userRoles,
            IIssueActivityStreamRepository activityStreams,
            IWorkgroupsRepository workgroups,
            IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
            ISynchronizeProjectIssueData projectIssueDataService,
            IssueListsAssignationService issueListsAssignationService,
            IUsersRepository users,
            VirtualUsersService virtualUsers)
        {
            _issues = issues;
            _collaborators = collaborators;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _userScope = userScope;
            _issueCollaborators = issueCollaborators;
            _userRoles = userRoles;
            _activityStreams = activityStreams;
            _workgroups = workgroups;
            _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
            _projectIssueDataService = projectIssueDataService;
            _issueListsAssignationService = issueListsAssignationService;
            _users = users;
            _virtualUsers = virtualUsers;
        }

        [Obsolete]
        public void Handle(InviteRequester command)
        {
            var newRequesterIsVirtual = _issueCollaborators.DetermineIsVirtual(command.NewRequesterId);
            SetRequester(command, newRequesterIsVirtual);
        }

        public void Handle(ChangeRequester command)
        {
            var newRequesterIsVirtual = _issueCollaborators.DetermineIsVirtual(command.NewRequesterId);
            SetRequester(command, newRequesterIsVirtual);
        }

        public void Handle(ChangeRequesterV2 command)
        {
            // No lookup happens here: the flag from the command is taken as is.
            SetRequester(command, command.NewRequesterIsVirtual);
        }

        private void SetRequester(IChangeRequesterCommand command, bool newRequesterIsVirtual)
        {
            var issue = _issues.GetById(command.IssueId);
            var owner = _collaborators.GetByUserId(command.EditorId);
            // An editor with no collaborator record stops the handler with ArgumentRequired before
            // anything is saved.
            Assert.ArgumentNotNull<ArgumentRequired>(owner, nameof(owner));
            // This role object is later cast to ICanChangeRequester; when it doesn't implement
            // that interface, the cast gives null and the domain call receives null.
            var issueCollaborator = _userRoles.GetIssueCollaborator(command.EditorId, issue.Id);

            var newRequester = _collaborators.GetByUserId(command.NewRequesterId);
            var registry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);

            // The avatar variant string is wrapped only when present, so a missing one reaches the
            // creation data and GetOrCreate as null.
            AvatarVariant newRequesterAvatarVariant = null;
            if (command.NewRequesterAvatarVariant != null)
            {
                newRequesterAvatarVariant = new AvatarVariant(command.NewRequesterAvatarVariant);
            }

            // The lookup result is replaced by whatever CreateOrRestoreCollaborator returns, and
            // everything below uses that record.
            newRequester = _issueCollaborators.CreateOrRestoreCollaborator(
                                command.EditorId,
                                newRequester,
                                new IssueCollaboratorsService.CollaboratorCreationData
                                {
                                    UserId = command.NewRequesterId,
                                    OriginalDisplayName = command.NewRequesterOriginalDisplayName,
                                    RequestedDisplayName = command.NewRequesterDisplayName,
                                    Email = command.NewRequesterEmailAddress,
                                    AvatarPath = command.NewRequesterAvatarPath,
                                    AvatarVariant = newRequesterAvatarVariant,
                                    IsVirtual = newRequesterIsVirtual,
                                },
                                registry);

            // A virtual user record is fetched or created only when the collaborator is virtual
            // and its linked user is owned by the editor; it is written only if that step produced
            // events.
            if (newRequester.IsVirtualUser && newRequester.IsLinkedUserOwnedBy(command.EditorId))
            {
                var virtualUser = _virtualUsers.GetOrCreate(command.NewRequesterId, command.NewRequesterDisplayName, command.NewRequesterEmailAddress, newRequesterAvatarVariant);
                if (virtualUser.MutatingEvents.Any())
                {
                    _users.Save(virtualUser, command);
                }
            }

            if (newRequester != null && newRequester.MutatingEvents.Any())
            {
                _collaborators.Save(newRequester, command);
            }

            // The registry may have been changed by the creation step above; an unchanged registry
            // is not written.
            if (registry.MutatingEvents.Any())
            {
                _collaboratorsNamesRegistries.Save(registry, command);
            }

            // Issues outside a workgroup skip this check; otherwise a requester who isn't a member
            // raises WorkgroupMemberRequired.
            if (issue.WorkgroupId != null)
            {
                var workgroup = _workgroups.GetById(issue.WorkgroupId.Value);
                Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(newRequester.UserId), $"Requester {newRequester.UserId} is not a member of the workgroup");
            }

            issue.ChangeRequester(issueCollaborator as ICanChangeRequester, newRequester);
            // When the requester change records no events, neither the issue nor an activity entry
            // is saved.
            if (issue.MutatingEvents.Any())
            {
                _issues.Save(issue, command);
                var activityStream = _activityStreams.GetForIssue(issue.Id);
                // The entry names the editor's collaborator user id as the actor, together with
                // the new requester's user id.
                activityStream.AddRequesterChanged(owner.UserId, newRequester.UserId);
                _activityStreams.Save(activityStream, command);
            }

            // This runs only when editors make themselves the requester. The stage reached by
            // MoveToNextStage is passed to the list assignation, so this order must stay, and
            // ApplicationTime.UtcNow is read once for each call.
            if (command.EditorId == command.NewRequesterId)
            {
                // Note: We don't check for $CollaborationRequirement like in UserService.SetAsRequester
                // because we are sure we have the correct $CollaborationRequirement flag in the target command.
                var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, 
                                                                                    command.EditorId, 
                                                                                    issue, 
                                                                                    ApplicationTime.UtcNow);
                _issueListsAssignationService.UserSetAsRequester(command.EditorId, 
                                                                 issue, 
                                                                 result.CurrentStage, 
                                                                 ApplicationTime.UtcNow, 
                                                                 command);
            }

            // Runs on every call, including when the issue itself recorded no change.
            _projectIssueDataService.Synchronize(issue, command);
        }
    }
}
