/*
 * Creates a new issue from either version of the create command and writes every aggregate the new
 * issue touches. Both public handlers settle whether the requester and assignee are virtual users,
 * then pass to one private Handle. That method builds the issue and its activity stream, and
 * resolves or creates the assignee invitation, requester collaborator, delay, contexts, recurrence
 * cycle, due date, reminder, checklist, project, summary, attachments and lifecycle stage. Related
 * aggregates are saved as they are finished; the issue is saved near the end. Project lock
 * propagation and list assignation run only after the issue is saved.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.IssueSummaries;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    /// <summary>
    /// Handles both issue creation commands. The two command versions differ only in how the
    /// virtual flags for the requester and assignee are obtained.
    /// </summary>
    public class CreateIssueHandler :
        IHandleCommand<CreateIssue>, IHandleCommand<CreateIssueV2>
    {
        private readonly IIssuesRepository _issues;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IContextsRepository _contexts;
        private readonly IGenerateCycleId _cycleIds;
        private readonly IGenerateContextId _contextIdGenerator;
        private readonly IGenerateWorkgroupContextId _workgroupContextIdGenerator;
        private readonly IssueCollaboratorsService _issueCollaborators;
        private readonly ICyclesRepository _cycles;
        private readonly IIssueLifecyclesRepository _issueLifecycles;
        /// <summary>
        /// Profile of the current user scope; the collaborator names registry is loaded for this
        /// user rather than for the command's creator.
        /// </summary>
        private readonly UserProfile _userScope;
        private readonly IHandleUserLocalTime _userTimeService;
        private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;
        private readonly IWorkgroupsRepository _workgroups;
        private readonly IWorkgroupContextsRepository _workgroupContexts;
        private readonly IUserRolesRepository _userRoles;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;
        private readonly IProvideIssueLifecycle _issueLifecycleProvider;
        private readonly IIssueActivityStreamRepository _activityStreams;
        private readonly IProjectsRepository _projects;
        private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
        private readonly IIssueSummariesRepository _summaries;
        private readonly IIssueNotificationsRepository _issueNotifications;
        private readonly IProvideIssueNotifications _issueNotificationsProvider;
        private readonly IssueListsAssignationService _issueListsAssignationService;
        private readonly IUsersRepository _users;
        private readonly VirtualUsersService _virtualUsers;

        /// <summary>
        /// Receives every repository, generator and service that issue creation writes to or reads
        /// from.
        /// </summary>
        public CreateIssueHandler(
            IIssuesRepository issues,
            ICollaboratorsRepository collaborators,
            IContextsRepository contexts,
            IGenerateCycleId cycleIds,
            IGenerateContextId contextIdGenerator,
            ICyclesRepository cycles,
            ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
            UserProfile userScope,
            IssueCollaboratorsService issueCollaborators,
            IIssueLifecyclesRepository issueLifecycles,
            IHandleUserLocalTime userTimeService,
            IIssueAssigneeInvitationRepository issueAssigneeInvitations,
            IWorkgroupsRepository workgroups,
            IUserRolesRepository userRoles,
            IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator,
            IProvideIssueLifecycle issueLifecycleProvider,
            IIssueActivityStreamRepository activityStreams,
            IProjectsRepository projects,
            IPropagateProjectIssueLocks propagateProjectIssueLocksService,
            IIssueSummariesRepository summaries,
            IIssueNotificationsRepository issueNotifications,
            IProvideIssueNotifications issueNotificationsProvider,
            IssueListsAssignationService issueListsAssignationService,
            IUsersRepository users,
            VirtualUsersService virtualUsers,
            IWorkgroupContextsRepository workgroupContexts,
            IGenerateWorkgroupContextId workgroupContextIdGenerator)
        {
            _issues = issues;
            _collaborators = collaborators;
            _contexts = contexts;
            _cycleIds = cycleIds;
            _cycles = cycles;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _userScope = userScope;
            _issueCollaborators = issueCollaborators;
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
            _issueNotifications = issueNotifications;
            _issueNotificationsProvider = issueNotificationsProvider;
            _issueListsAssignationService = issueListsAssignationService;
            _contextIdGenerator = contextIdGenerator;
            _users = users;
            _virtualUsers = virtualUsers;
            _workgroupContexts = workgroupContexts;
            _workgroupContextIdGenerator = workgroupContextIdGenerator;
        }

        /// <summary>
        /// For the first command version the virtual flags are not carried by the command, so each
        /// present participant id is looked up through the collaborators service; an absent id
        /// counts as not virtual.
        /// </summary>
        public void Handle(CreateIssue command)
        {
            var requesterIsVirtual = command.RequesterId.HasValue
                ? _issueCollaborators.DetermineIsVirtual(command.RequesterId.Value)
                : false;

            var assigneeIsVirtual = command.AssigneeId.HasValue
                ? _issueCollaborators.DetermineIsVirtual(command.AssigneeId.Value)
                : false;

            Handle(command, requesterIsVirtual, assigneeIsVirtual);
        }

        /// <summary>
        /// The second command version carries both virtual flags itself, so no lookup is needed.
        /// </summary>
        public void Handle(CreateIssueV2 command)
        {
            Handle(command, command.RequesterIsVirtual, command.AssigneeIsVirtual);
        }

        /// <summary>
        /// Shared creation path for both command versions. It mutates the issue in memory step by
        /// step and saves the related aggregates along the way; the issue itself is saved only
        /// after all stages have been applied.
        /// </summary>
        private void Handle(
            ICreateIssueCommand command,
            bool requesterIsVirtual,
            bool assigneeIsVirtual)
        {
            // A creation time supplied by the command (for example, replayed or offline-created
            // issues) wins over the current application clock; this UTC value drives the lifecycle
            // moves further down.
            DateTime creationTimeUtc = command.CreationDateTime ?? ApplicationTime.UtcNow;
            var creationTimeInUserLocalTime = _userTimeService.AdjustToLocalTime(creationTimeUtc);
            // The converted value is a wall-clock time in the user's zone, so its Kind is cleared
            // to Unspecified; this keeps DateTime from treating it as the server's local zone.
            // Cycles and reminders use this value.
            creationTimeInUserLocalTime = DateTime.SpecifyKind(creationTimeInUserLocalTime, DateTimeKind.Unspecified);

            // The creator must already exist as a collaborator; the assert rejects a missing one
            // with ArgumentRequired before anything is changed.
            var creator = _collaborators.GetByUserId(command.CreatorId);
            Assert.ArgumentNotNull<ArgumentRequired>(creator, nameof(creator));

            // Runs before any aggregate is built, so a repeated command id throws before any save
            // takes place.
            EnsureIssueWithProvidedIdDoesNotExist(
                issueId: command.Id,
                creator: creator);

            // The role object is the actor for most issue mutations below, while the creator
            // collaborator is passed where the domain methods take a collaborator.
            var issueCreator = _userRoles.GetIssueCreatorRole(command.CreatorId, command.Id);

            var requester = new Issue.Requester(command.RequesterId ?? creator.UserId);
            // The initial assignee is the creator when no assignee is given or the creator is
            // named; otherwise it is the requester, for example creator C, requester R, assignee A
            // gives assignee R. A different named person is reached later through an assignee
            // invitation rather than set directly here.
            var assignee = new Issue.Assignee(command.AssigneeId == null || command.AssigneeId == creator.UserId ? creator.UserId : requester.UserId);
            var issue = new Issue(
                creator,
                requester,
                assignee,
                command.Id,
                TaskManager.Domain.Issues.Title.Create(command.Title));

            // Must run after the issue exists, because the invitation check compares the requested
            // assignee with the issue's initial assignee.
            var invitedAssigneeCollaborator = GetInvitedAssigneeCollaborator(command, issue, assigneeIsVirtual);
            var activityStream = _activityStreams.GetForIssue(issue.Id);

            // Blank or whitespace descriptions are ignored; only this text branch writes a
            // description-changed entry to the activity stream.
            if (!string.IsNullOrWhiteSpace(command.Description))
            {
                issue.SetDescription(creator, new TextContent(command.Description));
                activityStream.AddDescriptionChanged(issueCreator.UserId);
            }

            // A recording and a transcription are applied through further SetDescription calls in
            // this fixed order after the text, and neither adds an activity entry here.
            if (command.RecordingAttachmentId != null)
            {
                issue.SetDescription(creator, new RecordingContent(command.RecordingAttachmentId.Value));
            }

            if (!string.IsNullOrWhiteSpace(command.DescriptionTranscription?.Text))
            {
                issue.SetDescription(creator, new TranscriptionContent(
                    rawText: command.DescriptionTranscription.Text,
                    confidence: command.DescriptionTranscription.Confidence));
            }

            var workgroup = default(Workgroup);

            // The workgroup is loaded only when the command names one; later membership checks
            // treat a null workgroup as no restriction.
            if (command.WorkgroupId != null)
            {
                workgroup = _workgroups.GetById(command.WorkgroupId.Value);

                issue.AttachWorkgroup(
                    issueCreator,
                    workgroup.Id,
                    command.WorkgroupSectionId);
            }

            var assigneeInvitation = default(IssueAssigneeInvitation);

            // The invitation id comes from the command when given, so a retried command can reuse
            // its id; otherwise a new id is generated.
            var assigneeInvitationId = command.IssueAssigneeInvitationId ??
                _issueAssigneeInvitationIdGenerator.GenerateNext();

            // A non-null invited collaborator means the command named an assignee who is neither
            // the requester nor the issue's initial assignee.
            if (invitedAssigneeCollaborator != null)
            {
                // The invited assignee must belong to the attached workgroup; the assert throws
                // WorkgroupMemberRequired before the invitation is created.
                Assert.True<WorkgroupMemberRequired>(
                    workgroup == null || workgroup.IsUserMember(invitedAssigneeCollaborator.UserId),
                    $"Assignee {invitedAssigneeCollaborator.UserId} is not a member of the workgroup");

                assigneeInvitation = IssueAssigneeInvitation.CreateWithDesignatedAcceptor(
                    assigneeInvitationId,
                    issue.Id,
                    issueCreator.UserId,
                    invitedAssigneeCollaborator,
                    issue);

                // A delegation entry is recorded only while the invitation is still pending; an
                // invitation that is accepted at once is recorded further down instead.
                if (!assigneeInvitation.IsAccepted)
                {
                    activityStream.AddIssueDelegated(
                        issueCreator.UserId,
                        issue.RequesterId,
                        assigneeInvitation.DesignatedAcceptorUserId!.Value);
                }
            }
            else if (command.WorkgroupId != null && command.SendToWholeWorkgroup)
            {
                assigneeInvitation = IssueAssigneeInvitation.CreateWithoutDesignatedAcceptor(assigneeInvitationId, issue.Id, issueCreator.UserId);
            }

            // Both invitation kinds are attached to the issue and saved here, before the issue
            // itself is saved.
            if (assigneeInvitation != null)
            {
                issue.AttachAssigneeInvitation(issueCreator, assigneeInvitation);

                // An invitation that is already accepted when created is applied to the issue at
                // once, so the accepted user becomes the assignee.
                if (assigneeInvitation.IsAccepted)
                {
                    issue.AcceptAssignee(creator.UserId, assigneeInvitation);

                    // No acceptance entry is written when the requester took the issue, since that
                    // is not a hand-over to another person.
                    if (assigneeInvitation.AcceptedUserId != issue.RequesterId)
                    {
                        activityStream.AddAcceptedByAssignee(
                            issueCreator.UserId,
                            assigneeInvitation.AcceptedUserId!.Value,
                            issue.RequesterId);
                    }
                }

                _issueAssigneeInvitations.Save(assigneeInvitation, command);
            }

            // The requester block runs only for an explicit requester id; otherwise the requester
            // stays the creator, as set when the issue was built.
            if (command.RequesterId.HasValue)
            {
                var requesterCollaborator = _collaborators.GetByUserId(command.RequesterId.Value);

                // The names registry belongs to the current user scope and is passed into the
                // collaborator service, which may record new display names in it; it is saved only
                // if that produced events.
                var collaboratorsNamesRegistry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
                var requesterAvatarVariant = command.RequesterAvatarVariant != null
                    ? new AvatarVariant(command.RequesterAvatarVariant)
                    : null;

                // Returns an existing collaborator, restores it, or creates one from the command's
                // display name, email and avatar data.
                requesterCollaborator = _issueCollaborators.CreateOrRestoreCollaborator(
                    command.CreatorId,
                    requesterCollaborator,
                    new IssueCollaboratorsService.CollaboratorCreationData
                    {
                        UserId = command.RequesterId.Value,
                        OriginalDisplayName = command.RequesterOriginalDisplayName,
                        RequestedDisplayName = command.RequesterDisplayName,
                        Email = command.RequesterEmailAddress,
                        AvatarPath = command.RequesterAvatarPath,
                        AvatarVariant = requesterAvatarVariant,
                        IsVirtual = requesterIsVirtual,
                    },
                    collaboratorsNamesRegistry);

                // A virtual requester linked to a user owned by the creator also needs its backing
                // user record, which is created or updated here and saved only when something
                // changed.
                if (requesterCollaborator.IsVirtualUser && requesterCollaborator.IsLinkedUserOwnedBy(command.CreatorId))
                {
                    var requesterUser = _virtualUsers.GetOrCreate(
                        command.RequesterId.Value,
                        command.RequesterDisplayName,
                        command.RequesterEmailAddress,
                        requesterAvatarVariant);

                    if (requesterUser.MutatingEvents.Any())
                    {
                        _users.Save(requesterUser, command);
                    }
                }

                if (requesterCollaborator != null &&
                    requesterCollaborator.MutatingEvents.Any())
                {
                    _collaborators.Save(requesterCollaborator, command);
                }

                if (collaboratorsNamesRegistry.MutatingEvents.Any())
                {
                    _collaboratorsNamesRegistries.Save(collaboratorsNamesRegistry, command);
                }

                // The membership check runs after the collaborator and registry have already been
                // saved, and before the requester is changed on the issue.
                Assert.True<WorkgroupMemberRequired>(
                    workgroup == null || workgroup.IsUserMember(requesterCollaborator.UserId),
                    $"Requester {requesterCollaborator.UserId} is not a member of the workgroup");

                issue.ChangeRequester(
                    issueCreator,
                    requesterCollaborator);

                activityStream.AddRequesterChanged(issueCreator.UserId, requesterCollaborator.UserId);
            }

            // A concrete delay date takes precedence over the infinite-delay flag when both are
            // set; with neither, no delay is applied.
            if (command.DelayDate != null)
            {
                issue.SetDelay(issueCreator, issueCreator, new TimeBasedDelay(command.DelayDate.Value));
            }
            else if (command.InfiniteDelay)
            {
                issue.SetDelay(issueCreator, issueCreator, new InfiniteDelay());
            }

            var contexts = new List<Context>();

            // Personal contexts are matched by name ignoring case. Missing ones are created in
            // memory here but saved only after the issue is attached to them.
            if (command.ContextNames?.Any() == true)
            {
                // Grouping by the upper-cased name first collapses existing contexts whose names
                // differ only in case, for example "Home" and "HOME". Without this, ToDictionary
                // with a case-insensitive comparer would throw on a duplicate key; the first
                // context of each group is kept.
                var contextsByName = _contexts.GetAll()
                    .GroupBy(x => x.Name.ToUpper())
                    .ToDictionary(x => x.First().Name, x => x.First(), StringComparer.InvariantCultureIgnoreCase);

                // Requested names are also deduplicated ignoring case, so "work" and "Work" yield
                // a single context and at most one new id.
                foreach (var contextName in command.ContextNames.Distinct(StringComparer.InvariantCultureIgnoreCase))
                {
                    if (!contextsByName.TryGetValue(contextName, out var context))
                    {
                        context = new Context(
                            _contextIdGenerator.GenerateNext(),
                            creator,
                            contextName);
                    }

                    contexts.Add(context);
                }
            }

            var workgroupContexts = new List<WorkgroupContext>();

            // Workgroup contexts are considered only when the issue is being created inside a
            // workgroup; the names are ignored otherwise.
            if (command.WorkgroupId != null && command.WorkgroupContextNames?.Any() == true)
            {
                // Uses the same duplicate-collapsing lookup as personal contexts, but scoped to
                // this workgroup's contexts.
                var contextsByName = _workgroupContexts.GetByWorkgroupId(command.WorkgroupId.Value)
                    .GroupBy(x => x.Name.ToUpper())
                    .ToDictionary(x => x.First().Name, x => x.First(), StringComparer.InvariantCultureIgnoreCase);

                foreach (var contextName in command.WorkgroupContextNames.Distinct(StringComparer.InvariantCultureIgnoreCase))
                {
                    if (!contextsByName.TryGetValue(contextName, out var workgroupContext))
                    {
                        // New workgroup contexts are owned by the workgroup and record the
                        // creator's user id rather than the collaborator.
                        workgroupContext = new WorkgroupContext(
                            _workgroupContextIdGenerator.GenerateNext(),
                            command.WorkgroupId.Value,
                            creator.UserId,
                            contextName);
                    }

                    workgroupContexts.Add(workgroupContext);
                }
            }

            var cycle = default(Cycle);

            if (command.Cycle != null)
            {
                // A cycle id supplied by the command is reused; otherwise a new one is generated.
                var cycleId = command.Cycle.CycleId ?? _cycleIds.GenerateNext();

                // Day, Week and Month get their own cycle types; any other cycle type falls
                // through to the yearly branch.
                if (command.Cycle.CycleType == CycleType.Day)
                {
                    var cycleParameters = new DailyCycleParameters
                    {
                        Id = cycleId,
                        Owner = creator,
                        Issue = issue,
                        CreationTime = creationTimeInUserLocalTime,
                        Interval = command.Cycle.Interval,
                        DueDateShift = command.Cycle.DueDateShift,
                    };

                    cycle = new DailyCycle(cycleParameters);
                }
                else if (command.Cycle.CycleType == CycleType.Week)
                {
                    var cycleParameters = new WeeklyCycleParameters
                    {
                        Id = cycleId,
                        Owner = creator,
                        Issue = issue,
                        CreationTime = creationTimeInUserLocalTime,
                        Interval = command.Cycle.Interval,
                        DueDateShift = command.Cycle.DueDateShift,
                        DaysOfWeek = command.Cycle.DaysOfWeek!,
                    };

                    cycle = new WeeklyCycle(cycleParameters);
                }
                else if (command.Cycle.CycleType == CycleType.Month)
                {
                    // Encodes the requested day for the monthly cycle: 1 for the first-day flag,
                    // -1 for the last-day flag, otherwise the given day, or 0 when none is given.
                    // The first-day flag wins if both flags are set.
                    int requestedDayOfMonth = 0;

                    if (command.Cycle.FirstDayOfMonth == true)
                    {
                        requestedDayOfMonth = 1;
                    }
                    else if (command.Cycle.LastDayOfMonth == true)
                    {
                        requestedDayOfMonth = -1;
                    }
                    else
                    {
                        requestedDayOfMonth = command.Cycle.DayOfMonth.GetValueOrDefault();
                    }

                    // Choosing a due date "in a month" is passed on as a shift of -1; otherwise
                    // the command's own shift is used, which may be null.
                    int? dueDateShift = command.Cycle.DueDateInAMonth == true ? -1 : command.Cycle.DueDateShift;

                    var cycleParameters = new MonthlyCycleParameters
                    {
                        Id = cycleId,
                        Owner = creator,
                        Issue = issue,
                        CreationTime = creationTimeInUserLocalTime,
                        Interval = command.Cycle.Interval,
                        DueDateShift = dueDateShift,
                        DayOfMonth = requestedDayOfMonth,
                    };

                    cycle = new MonthlyCycle(cycleParameters);
                }
                else
                {
                    // The yearly branch maps the due-date flag to a -1 shift in the same way as
                    // the monthly branch.
                    int? dueDateShift = command.Cycle.DueDateInAMonth == true ? -1 : command.Cycle.DueDateShift;

                    var cycleParameters = new YearlyCycleParameters
                    {
                        Id = cycleId,
                        Owner = creator,
                        Issue = issue,
                        CreationTime = creationTimeInUserLocalTime,
                        Interval = command.Cycle.Interval,
                        DueDateShift = dueDateShift,
                        Month = command.Cycle.MonthOfYear!.Value,
                        DayOfMonth = command.Cycle.DayOfMonth!.Value,
                    };

                    cycle = new YearlyCycle(cycleParameters);
                }

                // Attaching the cycle uses the user's local creation time, so the issue's due date
                // and state can change here.
                issue.SetCycle(issueCreator, cycle, creationTimeInUserLocalTime);

                // If the issue ends up closed after the cycle is attached and the requested stage
                // is anything other than Planned, the issue is reopened so it can be placed in
                // that stage later.
                if (command.LifecycleStage != null
                    && command.LifecycleStage != IssueLifecycleStage.Planned
                    && issue.State == IssueState.Closed)
                {
                    issue.Reopen(issueCreator);
                }
            }

            // Captured after the cycle was attached: true only when the cycle has a due-date shift
            // and that left the issue with a due date.
            var cycleDueDateShifted = command.Cycle != null && command.Cycle.HasDueDateShift && issue.DueDate.HasValue;

            // An explicit due date keeps only its date part and is logged in the activity stream;
            // without one, a due date that came only from the cycle shift is removed.
            if (command.DueDate != null)
            {
                var dueDate = TaskManager.Common.Types.DateOnly.ExtractFromDatetime(command.DueDate.Value);
                issue.SetDueDate(creator, dueDate);

                activityStream.AddDueDateSet(issueCreator.UserId, dueDate);
            }
            else if (command.DueDate == null && cycleDueDateShifted)
            {
                issue.RemoveDueDate(creator);
            }

            // The reminder is set on the cycle first, when there is one, and then on the issue
            // itself.
            if (command.RemindDate != null)
            {
                cycle?.SetReminder(creator, command.RemindDate.Value, creationTimeInUserLocalTime);
                issue.SetReminder(issueCreator, command.RemindDate.Value);
            }

            // The cycle is saved only after the reminder step, so a reminder set on it is part of
            // what is saved.
            if (cycle != null)
            {
                _cycles.Save(cycle, command);
            }

            // Checklist items are added in command order with the ids, sort orders and checked
            // states supplied by the command.
            if (command.ChecklistItems?.Any() == true)
            {
                foreach (var checklistItem in command.ChecklistItems)
                {
                    issue.AddChecklistItem(
                        creator,
                        checklistItem.Id,
                        checklistItem.Title,
                        checklistItem.SortOrder,
                        checklistItem.IsChecked);
                }
            }

            // The creation entry is appended after every other entry gathered above, and the
            // stream is saved before the issue.
            activityStream.AddIssueCreated(creator.UserId, issue.Id);
            _activityStreams.Save(activityStream, command);

            // A context is saved only when attaching the issue reports a change; a newly created
            // context is saved the same way.
            foreach (var context in contexts)
            {
                if (context.AttachIssue(creator, issue.Id))
                {
                    _contexts.Save(context, command);
                }
            }

            foreach (var workgroupContext in workgroupContexts)
            {
                if (workgroupContext.AttachIssue(creator.UserId, issue.Id))
                {
                    _workgroupContexts.Save(workgroupContext, command);
                }
            }

            // Holds the project's events after it is saved, so lock propagation can run once the
            // issue has also been saved.
            IEnumerable<IEvent>? projectMutatingEvents = null;

            if (command.ProjectId != null)
            {
                var project = _projects.GetById(command.ProjectId.Value);

                // The project stores a snapshot of the issue as it stands now, including assignee,
                // state, due date and any pending invitee. The pending flag reads the issue's
                // pending invitation id, and the pending assignee is the invitation's designated
                // acceptor, which is null for open invitations.
                project.AttachIssue(
                    issueCreator.UserId,
                    new ProjectIssueData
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
                        Watchers = issue.Watchers.ToList(),
                    });

                // The nested ProjectEditor passes the creator's user id as the actor allowed to
                // link the issue to the project.
                issue.AttachProject(new ProjectEditor(issueCreator.UserId), project.Id);

                _projects.Save(project, command);

                projectMutatingEvents = project.MutatingEvents;
            }

            // The summary is loaded by id, attached to the issue and saved right away.
            if (command.SummaryId != null)
            {
                var summary = _summaries.GetById(command.SummaryId.Value);
                summary.AttachIssue(issueCreator, issue.Id);
                _summaries.Save(summary, command);
            }

            // Attachment metadata from the command is copied onto new attachment objects; the
            // uploaded flag comes straight from the command.
            if (command.Attachments != null)
            {
                foreach (var attachmentData in command.Attachments)
                {
                    issue.AddAttachment(
                        issueCreator,
                        new Attachment(attachmentData.Id, attachmentData.Name, attachmentData.IsThumbnailAvailable)
                        {
                            AuthorUserId = attachmentData.AuthorId,
                            Extension = attachmentData.Extension,
                            Size = attachmentData.Size,
                            Uploaded = attachmentData.Uploaded,
                        });
                }
            }

            // Only issues created from the inbox or today quick-add sources get a quick-add
            // notification record.
            if (command.CreateSource is IssueCreateSource.InboxQuickAdd or IssueCreateSource.TodayQuickAdd)
            {
                var issueNotifications = _issueNotificationsProvider.ProvideFor(command.CreatorId, issue.Id, issue);
                issueNotifications.IssueCreatedFromQuickAdd();
                _issueNotifications.Save(issueNotifications, command);
            }

            var lifecycleSetupCompleted = false;

            // The lifecycle is obtained for the creator and this issue; it is saved below only if
            // a stage was set.
            var issueLifecycle = _issueLifecycleProvider.ProvideFor(command.CreatorId, command.Id, issue);

            // The automatic placement uses the UTC creation time and reports whether it changed
            // the stage and which stage is now current.
            var moveCreatedIssueResult = issueLifecycle.MoveCreatedIssueToCorrectStage(
                _userTimeService,
                command.CreatorId,
                issue,
                creationTimeUtc);

            if (moveCreatedIssueResult.StageChanged)
            {
                lifecycleSetupCompleted = true;
            }

            // A requested stage is applied when no automatic move happened, or when the automatic
            // move landed on a different stage. For example, an automatic move to Today with Today
            // requested does nothing more, while Soon requested after that move calls MoveToSoon.
            if (command.LifecycleStage != null &&
                (!lifecycleSetupCompleted || moveCreatedIssueResult.CurrentStage != command.LifecycleStage.Value))
            {
                // Only Soon, Tomorrow, Today and Anytime have explicit moves; any other requested
                // stage, such as Planned, leaves the lifecycle as the automatic step left it.
                switch (command.LifecycleStage.Value)
                {
                    case IssueLifecycleStage.Soon:
                        issueLifecycle.MoveToSoon(
                            _userTimeService,
                            creator.UserId,
                            issue.Id,
                            issue,
                            creationTimeUtc);

                        lifecycleSetupCompleted = true;
                        break;

                    case IssueLifecycleStage.Tomorrow:
                        issueLifecycle.MoveToTomorrow(
                            _userTimeService,
                            creator.UserId,
                            issue.Id,
                            issue,
                            creationTimeUtc);

                        lifecycleSetupCompleted = true;
                        break;

                    case IssueLifecycleStage.Today:
                        issueLifecycle.MoveToToday(
                            _userTimeService,
                            creator.UserId,
                            issue.Id,
                            issue,
                            creationTimeUtc);

                        lifecycleSetupCompleted = true;
                        break;

                    case IssueLifecycleStage.Anytime:
                        issueLifecycle.MoveToAnytime(
                            _userTimeService,
                            creator.UserId,
                            issue.Id,
                            issue,
                            creationTimeUtc);

                        lifecycleSetupCompleted = true;
                        break;
                }
            }

            // A lifecycle that no step moved is not saved.
            if (lifecycleSetupCompleted)
            {
                _issueLifecycles.Save(issueLifecycle, command);
            }

            // The issue is saved only after every mutation above, so its saved events include the
            // cycle, due date, reminder, checklist, project, attachment and lifecycle changes.
            _issues.Save(issue, command);

            // Project locks are propagated from the project's events only when a project was
            // attached, and only after the issue has been saved.
            if (projectMutatingEvents != null)
            {
                _propagateProjectIssueLocksService.Execute(projectMutatingEvents, command);
            }

            // The list assignation service is called last and always, with the lifecycle whether
            // or not it was saved.
            _issueListsAssignationService.IssueCreated(
                creator.UserId,
                issue,
                issueLifecycle,
                creationTimeUtc,
                command);
        }

        /// <summary>
        /// Throws InvalidOperation when the repository already has an issue with this id; the
        /// creator is used only in the message.
        /// </summary>
        private void EnsureIssueWithProvidedIdDoesNotExist(
            Id<Issue> issueId,
            Collaborator creator)
        {
            var issue = _issues.GetById(issueId);

            if (issue is not null)
            {
                throw new InvalidOperation($"Issue (CreatorId={creator.UserId},Id={issueId} already exists");
            }
        }

        /// <summary>
        /// Resolves the collaborator to invite as assignee, or null when no invitation is needed.
        /// Creating or updating that collaborator, its backing virtual user and the names registry
        /// all happen here as a side effect.
        /// </summary>
        private Collaborator? GetInvitedAssigneeCollaborator(
            ICreateIssueCommand command,
            Issue issue,
            bool assigneeIsVirtual)
        {
            // No invitation is needed when no assignee is named, when the assignee is the
            // requester, or when the assignee already matches the issue's initial assignee (the
            // creator case).
            if (command.AssigneeId == null || command.AssigneeId == command.RequesterId || command.AssigneeId == issue.AssigneeId)
            {
                return null;
            }

            var assignee = _collaborators.GetByUserId(command.AssigneeId.Value);

            // A virtual collaborator that has been converted to a real one is swapped for the real
            // collaborator, so the invitation targets the real person.
            if (assignee != null && assignee.IsVirtualUser && assignee.HasBeenConvertedToReal)
            {
                assignee = _collaborators.GetByCollaboratorId(assignee.RealCollaboratorId!);
            }

            var collaboratorsNamesRegistry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
            var assigneeAvatarVariant = command.AssigneeAvatarVariant != null
                ? new AvatarVariant(command.AssigneeAvatarVariant)
                : null;

            // The command's assignee id and display data are passed in along with the looked-up
            // collaborator, which may be null, and the service returns the collaborator to use.
            assignee = _issueCollaborators.CreateOrRestoreCollaborator(
                command.CreatorId,
                assignee,
                new IssueCollaboratorsService.CollaboratorCreationData
                {
                    UserId = command.AssigneeId.Value,
                    OriginalDisplayName = command.AssigneeOriginalDisplayName,
                    RequestedDisplayName = command.AssigneeDisplayName,
                    Email = command.AssigneeEmailAddress,
                    AvatarPath = command.AssigneeAvatarPath,
                    AvatarVariant = assigneeAvatarVariant,
                    IsVirtual = assigneeIsVirtual,
                },
                collaboratorsNamesRegistry);

            // As for the requester, a virtual assignee linked to a user owned by the creator gets
            // its backing user created or updated, and that user is saved only on change.
            if (assignee.IsVirtualUser && assignee.IsLinkedUserOwnedBy(command.CreatorId))
            {
                var assigneeUser = _virtualUsers.GetOrCreate(
                    command.AssigneeId.Value,
                    command.AssigneeDisplayName,
                    command.AssigneeEmailAddress,
                    assigneeAvatarVariant);

                if (assigneeUser.MutatingEvents.Any())
                {
                    _users.Save(assigneeUser, command);
                }
            }

            // The collaborator and names registry are saved only when they recorded events, before
            // the issue itself is saved.
            if (assignee != null && assignee.MutatingEvents.Any())
            {
                _collaborators.Save(assignee, command);
            }

            if (collaboratorsNamesRegistry.MutatingEvents.Any())
            {
                _collaboratorsNamesRegistries.Save(collaboratorsNamesRegistry, command);
            }

            return assignee;
        }

        /// <summary>
        /// Minimal actor passed to AttachProject; it carries only the user id of whoever attaches
        /// the issue to the project.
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
