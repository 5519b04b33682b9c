/*
 * Creates a new issue as a copy of a source issue. It copies the source's title, text and
 * transcription descriptions, due date, workgroup and project, and takes the recording, checklist
 * items, attachments, external links and summary from the command. Handle checks the source, the
 * creator and that the new id is free before building anything. It then attaches the copy to its
 * workgroup (with an open assignee invitation), workgroup contexts, contexts and project, saving
 * each aggregate as it goes. Next it places the copy in a lifecycle stage, possibly the source's
 * own stage, and saves the issue. Project lock propagation and issue-list assignment run last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueSummaries;
using TaskManager.Application.Projects;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

/// <summary>
/// Handles DuplicateIssue; its only fields are the injected repositories and services, set once in
/// the constructor.
/// </summary>
public class DuplicateIssueHandler : IHandleCommand<DuplicateIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IContextsRepository _contexts;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;
    private readonly IWorkgroupsRepository _workgroups;
    private readonly IUserRolesRepository _userRoles;
    private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    private readonly IIssueSummariesRepository _summaries;
    private readonly IssueListsAssignationService _issueListsAssignationService;
    private readonly IWorkgroupContextsRepository _workgroupContexts;

    public DuplicateIssueHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IContextsRepository contexts, IIssueLifecyclesRepository issueLifecycles,
        IHandleUserLocalTime userTimeService, IIssueAssigneeInvitationRepository issueAssigneeInvitations,
        IWorkgroupsRepository workgroups, IUserRolesRepository userRoles,
        IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator,
        IProvideIssueLifecycle issueLifecycleProvider, IIssueActivityStreamRepository activityStreams,
        IProjectsRepository projects, IPropagateProjectIssueLocks propagateProjectIssueLocksService,
        IIssueSummariesRepository summaries, 
        IssueListsAssignationService issueListsAssignationService, IWorkgroupContextsRepository workgroupContexts)
    {
        _issues = issues;
        _collaborators = collaborators;
        _contexts = contexts;
        _issueLifecycles = issueLifecycles;
        _userTimeService = userTimeService;
        _issueAssigneeInvitations = issueAssigneeInvitations;
        _workgroups = workgroups;
        _userRoles = userRoles;
        _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
        _issueLifecycleProvider = issueLifecycleProvider;
        _activityStreams = activityStreams;
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _summaries = summaries;
        _issueListsAssignationService = issueListsAssignationService;
        _workgroupContexts = workgroupContexts;
    }

    /// <summary>
    /// The order of saves below is deliberate: the invitation, contexts, activity stream, project
    /// and summary are saved before the lifecycle and the issue itself, and lock propagation and
    /// list assignment see the issue only after it is saved.
    /// </summary>
    public void Handle(DuplicateIssue command)
    {
        // The source issue must exist; it is checked before anything is read from it.
        Issue sourceIssue = _issues.GetById(command.SourceIssueId);
        Assert.ArgumentNotNull<ArgumentRequired>(sourceIssue, "sourceIssue");


        // A creation time supplied with the command wins over the current UTC time. It feeds only
        // the lifecycle moves and list assignment, not the Issue constructor.
        var creationDatetime = command.CreationDateTime ?? ApplicationTime.UtcNow;

        Collaborator creator = _collaborators.GetByUserId(command.CreatorId);
        Assert.ArgumentNotNull<ArgumentRequired>(creator, "creator");

        // Rejects a CreatedIssueId that is already taken, before any aggregate is created or
        // saved.
        EnsureIssueWithProvidedIdDoesNotExist(command.CreatedIssueId, creator);

        // issueCreator is the role passed to the attachment, workgroup, invitation, project and
        // summary calls, while the Collaborator creator is passed to the description, due date and
        // checklist calls.
        ICreateIssue issueCreator = _userRoles.GetIssueCreatorRole(command.CreatorId, command.CreatedIssueId);

        // The copy is requested by and assigned to the creator, whoever the source's requester and
        // assignee were.
        Issue.Requester requester = new Issue.Requester(creator.UserId);
        Issue.Assignee assignee = new Issue.Assignee(creator.UserId);

        // The title is rebuilt from the source's title text, and the last argument records the
        // source issue's id on the copy.
        Issue issue = new Issue(creator, requester, assignee, command.CreatedIssueId,
            TaskManager.Domain.Issues.Title.Create(sourceIssue.Title),
            sourceIssue.Id);
        // Activity entries for the new issue accumulate on this stream and are saved together
        // after the contexts are processed.
        var activityStream = _activityStreams.GetForIssue(issue.Id);

        // Only a copied text description adds a DescriptionChanged activity entry; the
        // transcription and recording descriptions add none.
        if (sourceIssue.TextDescription != null)
        {
            issue.SetDescription(creator, sourceIssue.TextDescription);
            activityStream.AddDescriptionChanged(issueCreator.UserId);
        }

        if (sourceIssue.TranscriptionDescription != null)
        {
            issue.SetDescription(creator, sourceIssue.TranscriptionDescription);
        }

        // The recording comes from the command's attachment id, not from the source issue.
        if (command.RecordingAttachmentId.HasValue)
        {
            issue.SetDescription(creator, new RecordingContent(command.RecordingAttachmentId.Value));
        }

        if (sourceIssue.TranscriptionDescription != null)
        {
            issue.SetDescription(creator, sourceIssue.TranscriptionDescription);
        }

        // The source's due date is copied unchanged, not shifted relative to the creation time.
        if (sourceIssue.DueDate.HasValue)
        {
            issue.SetDueDate(creator, sourceIssue.DueDate.Value);
        }

        // Checklist items come from the command, not from the source; each keeps its given id,
        // title and sort order.
        if (command.ChecklistItems != null)
        {
            foreach (IssueChecklistItem item in command.ChecklistItems)
            {
                issue.AddChecklistItem(creator, item.Id, item.Title, item.SortOrder, false);
            }
        }


        if (command.Attachments != null)
        {
            foreach (Attachment attachment in command.Attachments)
            {
                issue.AddAttachment(issueCreator, attachment);
            }
        }

        if (command.ExternalLinks != null)
        {
            foreach (ExternalLink externalLink in command.ExternalLinks)
            {
                // Each link's creator is looked up by the link's own CreatorUserId, so the link
                // keeps its author rather than becoming the duplicator's.
                issue.AddExternalLink(externalLink.Id, _collaborators.GetByUserId(externalLink.CreatorUserId),
                    externalLink.Type, externalLink.Url, externalLink.ExternalId);
            }
        }

        Workgroup workGroup = null;
        IssueAssigneeInvitation assigneeInvitation = null;
        // Workgroup handling runs only when the source belonged to a workgroup; the source's
        // section id is carried over with it.
        if (sourceIssue.WorkgroupId != null)
        {
            workGroup = _workgroups.GetById(sourceIssue.WorkgroupId.Value);
            issue.AttachWorkgroup(issueCreator, workGroup.Id, sourceIssue.WorkgroupSectionId);

            // The invitation id comes from the command when given and is generated otherwise. The
            // invitation is attached to the issue and saved in this same step.
            assigneeInvitation = IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(
                command.AssigneeInvitationId ?? _issueAssigneeInvitationIdGenerator.GenerateNext(), issue.Id,
                issueCreator.UserId);
            issue.AttachAssigneeInvitation(issueCreator, assigneeInvitation);
            _issueAssigneeInvitations.Save(assigneeInvitation, command);
            // WorkgroupContextIds is read only inside this branch, and it must not be null when
            // the source has a workgroup.
            foreach (var workgroupContextId in command.WorkgroupContextIds)
            {
                var wgContext = _workgroupContexts.GetById(workgroupContextId);

                // A workgroup context is saved only when AttachIssue returns true; a false result
                // leaves it unsaved.
                if (wgContext.AttachIssue(creator.UserId, issue.Id))
                {
                    _workgroupContexts.Save(wgContext, command);
                }
            }
        }

        // ContextIds is iterated for every duplicate and must not be null; as with workgroup
        // contexts, only a context whose AttachIssue returns true is saved.
        foreach (var contextId in command.ContextIds)
        {
            Context context = _contexts.GetById(contextId);
            if (context.AttachIssue(creator, issue.Id))
            {
                _contexts.Save(context, command);
            }
        }

        // The IssueCreated entry follows any DescriptionChanged entry, and the stream is saved
        // once with both.
        activityStream.AddIssueCreated(creator.UserId, issue.Id);
        _activityStreams.Save(activityStream, command);

        IEnumerable<IEvent> projectEvents = null;
        if (sourceIssue.ProjectId.HasValue)
        {
            Project project = _projects.GetById(sourceIssue.ProjectId.Value);
            // If the project places the source issue under a parent issue, the copy is attached
            // under that same parent; otherwise it is attached without a parent.
            Id<Issue>? projectPortfolioIssueId = project.GetParentIssueId(sourceIssue.Id);
            if (projectPortfolioIssueId != null)
            {
                // The project gets a snapshot of the copy's current state. HasAssigneeInvitation
                // is true only when the workgroup branch attached an invitation, and
                // IsHelpRequested is always false.
                project.AttachIssue(issueCreator.UserId, new ProjectIssueData()
                {
                    Id = issue.Id,
                    AssigneeId = issue.AssigneeId,
                    Title = issue.Title,
                    State = Project.MapState(issue.State),
                    DueDate = issue.DueDate,
                    RequesterId = issue.RequesterId,
                    IsHelpRequested = false,
                    HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                    WorkgroupId = issue.WorkgroupId,
                    PendingAssigneeId = assigneeInvitation?.DesignatedAcceptorUserId,
                    Watchers = issue.Watchers.ToList()
                }, projectPortfolioIssueId.Value);
            }
            else
            {
                project.AttachIssue(issueCreator.UserId, new ProjectIssueData()
                {
                    Id = issue.Id,
                    AssigneeId = issue.AssigneeId,
                    Title = issue.Title,
                    State = Project.MapState(issue.State),
                    DueDate = issue.DueDate,
                    RequesterId = issue.RequesterId,
                    IsHelpRequested = false,
                    HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                    WorkgroupId = issue.WorkgroupId,
                    PendingAssigneeId = assigneeInvitation?.DesignatedAcceptorUserId,
                    Watchers = issue.Watchers.ToList()
                });
            }

            // The issue side of the link uses the private ProjectEditor, which carries only the
            // creator's user id.
            issue.AttachProject(new ProjectEditor(issueCreator.UserId), project.Id);
            _projects.Save(project, command);
            // The project's events are kept so lock propagation can run later, after the issue
            // itself has been saved.
            projectEvents = project.MutatingEvents;
        }

        if (command.Summary != null)
        {
            var summary = new IssueSummary(command.Summary.Id);
            summary.SetContentAvailable(new IssueSummaryContent()
            {
                Text = command.Summary.Text
            });
            summary.AttachIssue(issueCreator, issue.Id);
            _summaries.Save(summary, command);
        }

        bool issueStageChanged = false;
        // The lifecycle is for the creator's view of the new issue, keyed by the new issue id.
        IssueLifecycle lifecycle = _issueLifecycleProvider.ProvideFor(creator.UserId, command.CreatedIssueId, issue);

        // The first placement uses the creation time; the result reports whether the stage changed
        // and which stage the issue is now in.
        IssueLifecycle.ChangeStageResult changeStageResult = lifecycle
            .MoveCreatedIssueToCorrectStage(_userTimeService, command.CreatorId, issue, creationDatetime);
        if (changeStageResult.StageChanged)
        {
            issueStageChanged = true;
        }


        // The source's stage is copied only when the creator was the source's assignee with no
        // pending invitation, and the source has a lifecycle. Example: the source is in Tomorrow
        // and the computed move put the copy in Today, so MoveToTomorrow runs. If the computed
        // move already reached Tomorrow, no second move is made.
        if (sourceIssue.AssigneeId == creator.UserId && !sourceIssue.PendingAssigneeInvitationId.HasValue)
        {
            IssueLifecycle originalIssueLifecycle = _issueLifecycles.GetForIssue(creator.UserId, sourceIssue.Id);
            if (originalIssueLifecycle != null)
            {
                if (!issueStageChanged || changeStageResult.CurrentStage != originalIssueLifecycle.Stage)
                {
                    // Stages other than the four listed keep the stage computed above.
                    switch (originalIssueLifecycle.Stage)
                    {
                        case IssueLifecycleStage.Soon:
                            lifecycle.MoveToSoon(_userTimeService, creator.UserId, issue.Id, issue, creationDatetime);
                            issueStageChanged = true;
                            break;
                        case IssueLifecycleStage.Tomorrow:
                            lifecycle.MoveToTomorrow(_userTimeService, creator.UserId, issue.Id, issue, creationDatetime);
                            issueStageChanged = true;
                            break;
                        case IssueLifecycleStage.Today:
                            lifecycle.MoveToToday(_userTimeService, creator.UserId, issue.Id, issue, creationDatetime);
                            issueStageChanged = true;
                            break;
                        case IssueLifecycleStage.Anytime:
                            lifecycle.MoveToAnytime(_userTimeService, creator.UserId, issue.Id, issue,
                                creationDatetime);
                            issueStageChanged = true;
                            break;
                    }
                }
            }
        }

        // The lifecycle is saved only if the computed placement or the copied-stage move changed
        // it.
        if (issueStageChanged)
        {
            _issueLifecycles.Save(lifecycle, command);
        }

        _issues.Save(issue, command);

        // Project lock propagation runs only when the source had a project and the copy was
        // attached to it.
        if (projectEvents != null)
        {
            _propagateProjectIssueLocksService.Execute(projectEvents, command);
        }

        // List assignment runs last, so it sees the issue's final lifecycle.
        _issueListsAssignationService.IssueCreated(creator.UserId, issue, lifecycle, creationDatetime, command);
    }

    /// <summary>
    /// Throws InvalidOperation naming the creator and the id when any issue already has this id.
    /// </summary>
    private void EnsureIssueWithProvidedIdDoesNotExist(Id<Issue> issueId, Collaborator creator)
    {
        Issue issue = _issues.GetById(issueId);
        if (issue != null)
        {
            throw new InvalidOperation($"Issue (CreatorId={creator.UserId},Id={issueId} already exists");
        }
    }
    

    /// <summary>
    /// A minimal ICanManageProjectBelonging that carries only a user id; it is used when linking
    /// the copy to its project.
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
