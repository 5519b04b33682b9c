/*
 * Creates a project whose root issue is either an existing issue or a new one built from command
 * data. Both handlers take the same path. They get the issue and snapshot it, with its
 * help-request flag and pending invitation, into ProjectIssueData. They then build the Project
 * around that snapshot, record the project id on the issue, save the project and then the issue,
 * pass the project's raised events to lock propagation, and notify issue-list assignment. The
 * new-issue handler also creates the issue with the creator as both requester and assignee. It can
 * attach a workgroup and an assignee invitation, and it logs an issue-created activity.
 */
using System;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using static TaskManager.Domain.Workgroups.PredefinedSections;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects
{
    /// <summary>
    /// Marked Obsolete; its handler turns it into CreateProjectForExistingIssue with the same three
    /// ids, so both commands have the same effect.
    /// </summary>
    [Obsolete("Use CreateProjectForExistingIssue or CreateProjectForNewIssue")]
    public class CreateProject : Command
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<Issue> IssueId { get; protected set; }
        public Id<User> CreatorId { get; protected set; }
        protected CreateProject()
        { }
    }

    public class CreateProjectForExistingIssue : Command
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<Issue> IssueId { get; protected set; }
        public Id<User> CreatorId { get; protected set; }

        protected CreateProjectForExistingIssue()
        { }
        public CreateProjectForExistingIssue(Id<Project> projectId, Id<Issue> issueId, Id<User> creatorId)
        {
            ProjectId = projectId;
            IssueId = issueId;
            CreatorId = creatorId;
        }
    }

    /// <summary>
    /// One handler serves both the obsolete command and the current one.
    /// </summary>
    public class CreateProjectForExistingIssueHandler
        : IHandleCommand<CreateProject>, IHandleCommand<CreateProjectForExistingIssue>
    {
        private readonly IIssuesRepository _issues;
        private readonly IIssueHelpRequestsRepository _issueHelpRequests;
        private readonly IProjectsRepository _projects;
        private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
        private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
        private readonly IssueListsAssignationService _issueListsAssignationService;

        public CreateProjectForExistingIssueHandler(IIssuesRepository issues, IIssueHelpRequestsRepository issueHelpRequests, IProjectsRepository projects, IPropagateProjectIssueLocks propagateProjectIssueLocksService, IIssueAssigneeInvitationRepository assigneeInvitations, IssueListsAssignationService issueListsAssignationService)
        {
            _issues = issues;
            _issueHelpRequests = issueHelpRequests;
            _projects = projects;
            _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
            _assigneeInvitations = assigneeInvitations;
            _issueListsAssignationService = issueListsAssignationService;
        }

        public void Handle(CreateProject command)
        {
            Handle(new CreateProjectForExistingIssue(command.ProjectId, command.IssueId, command.CreatorId));
        }
        public void Handle(CreateProjectForExistingIssue command)
        {
            Issue issue = _issues.GetById((Id<Issue>)command.IssueId.Value);
            // A missing issue raises ArgumentException here, whereas AttachIssueToProject raises a
            // plain Exception for the same case.
            if (issue == null)
                throw new ArgumentException($"Issue with id {command.IssueId} not found");

            // The help-request record may be null; IsHelpRequested then falls back to false.
            TaskManager.Domain.IssueHelpRequests.IssueHelpRequests issueHelpRequests = _issueHelpRequests.GetForIssue(issue.Id);

            IssueAssigneeInvitation invitation = null;
            if (issue.PendingAssigneeInvitationId.HasValue)
                invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

            // These are the same snapshot fields that AttachIssueToProject builds: state mapped
            // through Project.MapState, invitation presence taken from the id alone, the pending
            // assignee taken from the loaded invitation, and watchers copied into a new list.
            var projectIssueData = new ProjectIssueData
            {
                Id = issue.Id,
                AssigneeId = issue.AssigneeId,
                Title = issue.Title,
                State = Project.MapState(issue.State),
                DueDate = issue.DueDate,
                RequesterId = issue.RequesterId,
                IsHelpRequested = issueHelpRequests?.HelpRequested ?? false,
                WorkgroupId = issue.WorkgroupId,
                PendingAssigneeId = invitation?.DesignatedAcceptorUserId,
                HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                Watchers = issue.Watchers.ToList()
            };

            // The project is built around the snapshot and the creator id. The issue is linked
            // afterwards, so project construction sees the issue before the issue carries any
            // project id.
            var project = new Project(
                command.ProjectId,
                command.CreatorId,
                projectIssueData);
            // ProjectCreator wraps the creator id as the ICanManageProjectBelonging that the issue
            // expects.
            issue.AttachProject(new ProjectCreator(command.CreatorId), project.Id);
            _projects.Save(project, command);
            _issues.Save(issue, command);
            // MutatingEvents holds what the new project raised, so lock propagation covers the
            // freshly created project. List assignment runs last with the current application
            // time.
            _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
            _issueListsAssignationService.IssueAttachedToProject(command.CreatorId, issue, ApplicationTime.UtcNow, command);
        }

        /// <summary>
        /// Carries only the creator's user id; the new-issue handler below has an identical private
        /// class.
        /// </summary>
        private class ProjectCreator : ICanManageProjectBelonging
        {
            public Id<User> UserId { get; }

            public ProjectCreator(Id<User> userId)
            {
                UserId = userId;
            }
        }
    }

    /// <summary>
    /// Carries what is needed to create a project and its root issue together. The public
    /// constructor rejects a null issue payload, so instances built through it always have
    /// IssueData.
    /// </summary>
    public class CreateProjectForNewIssue : Command
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<User> CreatorId { get; protected set; }
        public IssueData Issue { get; protected set; }
        protected CreateProjectForNewIssue()
        { }
        public CreateProjectForNewIssue(Id<Project> projectId, Id<User> creatorId, IssueData issue)
        {
            if (issue is null) throw new ArgumentNullException(nameof(issue));
            ProjectId = projectId;
            CreatorId = creatorId;
            Issue = issue;
        }

        /// <summary>
        /// Data for the new root issue. Workgroup and the invitation id are optional, and
        /// CreateRootIssue uses them only when both are present.
        /// </summary>
        public class IssueData
        {
            public Id<Issue> IssueId { get; set; }
            public string Title { get; set; }
            public bool MarkAsNewThing { get; set; }
            public WorkgroupData Workgroup { get; set; }
            public Id<IssueAssigneeInvitation>? IssueAssigneeInvitationId { get; set; }
            protected IssueData()
            {
            }

            /// <summary>
            /// Chains to the full constructor with no workgroup and an invitation id converted from
            /// a null string. Because Workgroup is null, CreateRootIssue skips its
            /// workgroup-and-invitation branch.
            /// </summary>
            public IssueData(Id<Issue> issueId, string title, bool markAsNewThing)
                : this(issueId, title, markAsNewThing, null, (Id<IssueAssigneeInvitation>)(string)null)
            {
            }

            public IssueData(Id<Issue> issueId, string title, bool markAsNewThing, WorkgroupData workgroup, Id<IssueAssigneeInvitation> invitationId)
            {
                // Rejects null and empty titles before any field is set; a title of only
                // whitespace passes this check.
                if (string.IsNullOrEmpty(title)) throw new ArgumentException("Value cannot be null or empty.", nameof(title));
                IssueId = issueId;
                Title = title;
                MarkAsNewThing = markAsNewThing;
                Workgroup = workgroup;
                IssueAssigneeInvitationId = invitationId;
            }

            /// <summary>
            /// Target workgroup and section; when SectionId is null, CreateRootIssue uses
            /// Defaults.ActiveSectionId.
            /// </summary>
            public class WorkgroupData
            {
                public Id<Workgroup>? Id { get; set; }
                public Id<WorkgroupSection>? SectionId { get; set; }
                protected WorkgroupData()
                { }

                public WorkgroupData(Id<Workgroup>? id, Id<WorkgroupSection>? sectionId)
                {
                    Id = id;
                    SectionId = sectionId;
                }
            }
        }
    }

    public class CreateProjectForNewIssueHandler : IHandleCommand<CreateProjectForNewIssue>
    {
        private readonly IIssuesRepository _issues;
        private readonly IIssueHelpRequestsRepository _issueHelpRequests;
        private readonly IProjectsRepository _projects;
        private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
        private readonly IIssueActivityStreamRepository _activityStreams;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IssueListsAssignationService _issueListsAssignationService;
        private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
        private readonly IUserRolesRepository _userRoles;

        public CreateProjectForNewIssueHandler(IIssuesRepository issues, IIssueHelpRequestsRepository issueHelpRequests, IProjectsRepository projects, IPropagateProjectIssueLocks propagateProjectIssueLocksService, IIssueActivityStreamRepository activityStreams, ICollaboratorsRepository collaborators, IIssueAssigneeInvitationRepository assigneeInvitations, IUserRolesRepository userRoles, IssueListsAssignationService issueListsAssignationService)
        {
            _issues = issues;
            _issueHelpRequests = issueHelpRequests;
            _projects = projects;
            _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
            _activityStreams = activityStreams;
            _collaborators = collaborators;
            _assigneeInvitations = assigneeInvitations;
            _userRoles = userRoles;
            _issueListsAssignationService = issueListsAssignationService;
        }

        /// <summary>
        /// The root issue is created and its activity logged first, but the issue itself is
        /// persisted only after the project, in the save calls below.
        /// </summary>
        public void Handle(CreateProjectForNewIssue command)
        {
            Issue issue = CreateRootIssue(command);

            // For a just-created issue the help-request record may not exist, and the
            // null-conditional below turns that case into false.
            TaskManager.Domain.IssueHelpRequests.IssueHelpRequests issueHelpRequests = _issueHelpRequests.GetForIssue(issue.Id);

            IssueAssigneeInvitation invitation = null;
            // This is set only when CreateRootIssue attached an invitation, which happens only
            // when both a workgroup id and an invitation id were supplied.
            if (issue.PendingAssigneeInvitationId.HasValue)
                invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

            var projectIssueData = new ProjectIssueData
            {
                Id = issue.Id,
                AssigneeId = issue.AssigneeId,
                Title = issue.Title,
                State = Project.MapState(issue.State),
                DueDate = issue.DueDate,
                RequesterId = issue.RequesterId,
                IsHelpRequested = issueHelpRequests?.HelpRequested ?? false,
                WorkgroupId = issue.WorkgroupId,
                PendingAssigneeId = invitation?.DesignatedAcceptorUserId,
                HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                Watchers = issue.Watchers.ToList()
            };

            var project = new Project(
                command.ProjectId,
                command.CreatorId,
                projectIssueData);
            issue.AttachProject(new ProjectCreator(command.CreatorId), project.Id);
            // The project is saved before the issue, and both saves use the same command.
            _projects.Save(project, command);
            _issues.Save(issue, command);
            _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
            _issueListsAssignationService.IssueAttachedToProject(command.CreatorId, issue, ApplicationTime.UtcNow, command);
        }

        /// <summary>
        /// Builds the root issue in memory and saves the invitation and the activity stream, but
        /// not the issue itself; Handle saves the issue later.
        /// </summary>
        private Issue CreateRootIssue(CreateProjectForNewIssue command)
        {
            Collaborator creator = _collaborators.GetByUserId(command.CreatorId);
            // The creator must exist as a collaborator. A null lookup fails this assertion before
            // any issue, invitation or activity is created.
            Assert.ArgumentNotNull<ArgumentRequired>(creator, nameof(creator));

            // This role object acts for the workgroup and invitation attachments, and it is
            // fetched even when neither is attached.
            ICreateIssue issueCreator = _userRoles.GetIssueCreatorRole(command.CreatorId, command.Issue.IssueId);

            // The creator becomes both the requester and the assignee of the new issue.
            var requester = new Issue.Requester(command.CreatorId);
            var assignee = new Issue.Assignee(command.CreatorId);
            var rootIssue = new Issue(
                creator,
                requester,
                assignee,
                command.Issue.IssueId,
                Title.Create(command.Issue.Title));

            // Both a workgroup id and an invitation id are required. For example, a Workgroup with
            // its Id set but a null IssueAssigneeInvitationId skips the whole block, so the issue
            // gets neither a workgroup nor an invitation.
            if (command.Issue.Workgroup?.Id != null && command.Issue.IssueAssigneeInvitationId.HasValue)
            {
                // The workgroup is attached before the invitation, and a missing section id falls
                // back to Defaults.ActiveSectionId.
                rootIssue.AttachWorkgroup(issueCreator, command.Issue.Workgroup.Id.Value, command.Issue.Workgroup.SectionId ?? Defaults.ActiveSectionId);
                // The invitation is created without a designated acceptor and is tied to the new
                // issue id.
                var invitation = IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(
                                    command.Issue.IssueAssigneeInvitationId.Value,
                                    command.Issue.IssueId,
                                    command.CreatorId);
                rootIssue.AttachAssigneeInvitation(issueCreator, invitation);
                // The invitation is saved here inside CreateRootIssue, so it is persisted before
                // both the issue and the project.
                _assigneeInvitations.Save(invitation, command);
            }

            // The activity stream is fetched by the new issue's id, given an issue-created entry
            // under the creator's user id, and saved before the issue itself.
            var activityStream = _activityStreams.GetForIssue(rootIssue.Id);
            activityStream.AddIssueCreated(creator.UserId, rootIssue.Id);
            _activityStreams.Save(activityStream, command);

            return rootIssue;
        }

        /// <summary>
        /// The same minimal creator wrapper as the one in the existing-issue handler.
        /// </summary>
        private class ProjectCreator : ICanManageProjectBelonging
        {
            public Id<User> UserId { get; }

            public ProjectCreator(Id<User> userId)
            {
                UserId = userId;
            }
        }
    }
}
