/*
 * Completes an issue's cycle. It loads the issue, requires the editor's collaborator record, gets
 * the editor's cycle-manager role, removes the cycle and saves the issue. It then moves the issue
 * to its next lifecycle stage, synchronizes project issue data and updates issue lists with the
 * stage that the move returned.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class CompleteIssueCycleHandler : IHandleCommand<CompleteIssueCycle>
    {
        private readonly IIssuesRepository _issues;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
        private readonly IUserRolesRepository _userRoles;
        private readonly ISynchronizeProjectIssueData _projectIssueDataService;
        private readonly IssueListsAssignationService _issueListsAssignationService;

        public CompleteIssueCycleHandler(IIssuesRepository issues,
                                         ICollaboratorsRepository collaborators,
                                         IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
                                         IUserRolesRepository userRoles,
                                         ISynchronizeProjectIssueData projectIssueDataService,
                                         IssueListsAssignationService issueListsAssignationService)
        {
            _issues = issues;
            _collaborators = collaborators;
            _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
            _userRoles = userRoles;
            _projectIssueDataService = projectIssueDataService;
            _issueListsAssignationService = issueListsAssignationService;
        }

        public void Handle(CompleteIssueCycle command)
        {
            var issue = _issues.GetById(command.IssueId);
            var editor = _collaborators.GetByUserId(command.EditorId);
            // A missing collaborator record stops the handler with ArgumentRequired before the
            // issue is changed.
            Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));
            // This role object is what RemoveCycle receives as the acting manager.
            var issueCycleManager = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);

            // The issue's current state is passed along with the manager.
            issue.RemoveCycle(issueCycleManager, issue.State);
            // The cycle removal is saved before the stage move below, which receives the same
            // issue object.
            _issues.Save(issue, command);
           
            // Its result supplies CurrentStage for the list assignation at the end, so this call
            // must come first.
            var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command,
                                                                                command.EditorId,
                                                                                issue, 
                                                                                ApplicationTime.UtcNow);
            _projectIssueDataService.Synchronize(issue, command);

            // ApplicationTime.UtcNow is read again here, separately from the read passed to
            // MoveToNextStage.
            _issueListsAssignationService.IssueCycleCompleted(command.EditorId, 
                                                              issue, 
                                                              result.CurrentStage, 
                                                              ApplicationTime.UtcNow, 
                                                              command);
        }
    }
}
