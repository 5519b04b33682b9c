/*
 * Attaches an existing issue to an existing project in one command. The handler loads the issue
 * and the project and stops if either is missing or if the issue already belongs to a project. It
 * then snapshots the issue, its help-request flag and any pending assignee invitation into
 * ProjectIssueData. The project records that snapshot, under a parent issue if one was given, and
 * the issue records the project id. Both are saved with the command, and then lock propagation and
 * issue-list assignment run.
 */
using System;
using System.Linq;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects
{
    public class AttachIssueToProject : Command
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<Issue> IssueId { get; protected set; }
        public Id<User> EditorId { get; protected set; }
        /// <summary>
        /// Optional and publicly settable, unlike the other ids; when it is null the handler calls
        /// the AttachIssue overload that takes no parent issue.
        /// </summary>
        public Id<Issue>? ParentIssueId { get; set; }
        protected AttachIssueToProject()
        { }
        public AttachIssueToProject(Id<Project> projectId, Id<Issue> issueId, Id<User> editorId)
        {
            ProjectId = projectId;
            IssueId = issueId;
            EditorId = editorId;
        }
    }

    public class AttachIssueToProjectHandler : IHandleCommand<AttachIssueToProject>
    {
        private readonly IIssuesRepository _issues;
        private readonly IIssueHelpRequestsRepository _issueHelpRequests;
        private readonly IProjectsRepository _projects;
        private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
        private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
        private readonly IssueListsAssignationService _issueListsAssignationService;

        public AttachIssueToProjectHandler(IIssuesRepository issues, IIssueHelpRequestsRepository issueHelpRequests, IProjectsRepository projects, IPropagateProjectIssueLocks propagateProjectIssueLocksService, IIssueAssigneeInvitationRepository assigneeInvitations, IssueListsAssignationService issueListsAssignationService)
        {
            _issues = issues;
            _issueHelpRequests = issueHelpRequests;
            _projects = projects;
            _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
            _assigneeInvitations = assigneeInvitations;
            _issueListsAssignationService = issueListsAssignationService;
        }

        public void Handle(AttachIssueToProject command)
        {
            Issue issue = _issues.GetById(command.IssueId);
            // The issue is checked before the project is loaded, so a missing or already attached
            // issue fails without any project lookup.
            if (issue == null)
                throw new Exception($"Issue {command.IssueId} not found");
            // An issue can belong to only one project here, and the message names the project it
            // already has.
            if (issue.ProjectId.HasValue)
                throw new Exception($"Issue {command.IssueId} already attached to project {issue.ProjectId}");

            var project = _projects.GetById(command.ProjectId);
            if (project == null)
                throw new Exception($"Project {command.ProjectId} not found");

            // This may be null; the null-conditional below then treats the issue as having no help
            // requested.
            TaskManager.Domain.IssueHelpRequests.IssueHelpRequests issueHelpRequests = _issueHelpRequests.GetForIssue(command.IssueId);

            IssueAssigneeInvitation invitation = null;
            if (issue.PendingAssigneeInvitationId.HasValue)
                invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

            // The snapshot maps the state through Project.MapState and copies Watchers into a new
            // list. HasAssigneeInvitation depends only on the id being present, so it can be true
            // while PendingAssigneeId is null if the invitation lookup found nothing.
            var projectIssueData = new ProjectIssueData
            {
                Id = issue.Id,
                AssigneeId = issue.AssigneeId,
                Title = issue.Title,
                State = Project.MapState(issue.State),
                DueDate = issue.DueDate,
                RequesterId = issue.RequesterId,
                IsHelpRequested = issueHelpRequests?.HelpRequested ?? false,
                HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                WorkgroupId = issue.WorkgroupId,
                PendingAssigneeId = invitation?.DesignatedAcceptorUserId,
                Watchers = issue.Watchers.ToList()
            };

            if (!command.ParentIssueId.HasValue)
            {
                project.AttachIssue(command.EditorId, projectIssueData);
            }
            else
            {
                project.AttachIssue(command.EditorId, projectIssueData, command.ParentIssueId.Value);
            }
            // ProjectEditor wraps the editor id in the ICanManageProjectBelonging form that the
            // issue requires. Nothing is saved until both sides of the link have been set.
            issue.AttachProject(new ProjectEditor(command.EditorId), project.Id);
            _projects.Save(project, command);
            _issues.Save(issue, command);
            // This receives the events the project raised during this command, so it must run
            // after AttachIssue; list assignment is stamped with the current application time.
            _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
            _issueListsAssignationService.IssueAttachedToProject(command.EditorId, issue, ApplicationTime.UtcNow, command);
        }

        /// <summary>
        /// A minimal ICanManageProjectBelonging that holds only the editor's user id.
        /// </summary>
        private class ProjectEditor : ICanManageProjectBelonging
        {
            public ProjectEditor(Id<User> userId)
            {
                UserId = userId;
            }

            public Id<User> UserId { get; }
        }
    }
}
