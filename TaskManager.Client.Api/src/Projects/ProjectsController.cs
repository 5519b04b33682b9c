/*
 * Exposes HTTP endpoints under the projects route. Writes are turned into commands sent through
 * the dispatcher, and reads are answered from the read model. Write actions never return project
 * data: they reply Accepted, or reply through CommandAccepted with the command id plus the ids the
 * server chose. Project creation sends one of three commands, depending on whether the request
 * splits a project, carries a title, or only names an issue. The three Update actions share one
 * flow: each new issue in the submitted list gets server ids and a create command, a final
 * UpdateProject command swaps client ids for server ids, and all of these are sent together in one
 * batch.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Client.Api.Projects.Models;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssuesManagementModes;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.Projects;
using TaskManager.ReadModel.Projects.Models;

namespace TaskManager.Client.Api.Projects
{
    /// <summary>
    /// Every action passes the caller's id, taken from UserId or Request.GetUserId(), into each
    /// query or command it issues.
    /// </summary>
    [Route("projects")]
    public class ProjectsController : UserSpecificController
    {
        /// <summary>
        /// Used only when a create request carries no project id of its own.
        /// </summary>
        private readonly IGenerateProjectId _projectIdGenerator;
        private readonly IDispatchCommand _commands;
        private readonly TaskManager.Common.ReadModel.IReadModel _readModel;
        /// <summary>
        /// Supplies server issue ids for Create when the request has none, and for every new issue
        /// in the Update actions.
        /// </summary>
        private readonly IGenerateIssueId _issueIds;
        /// <summary>
        /// Invitation ids are drawn only when an issue goes to a workgroup or to someone other than
        /// the caller; see Create and the Update loops.
        /// </summary>
        private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;

        public ProjectsController(
            IGenerateProjectId projectIdGenerator,
            IDispatchCommand commands,
            TaskManager.Common.ReadModel.IReadModel readModel,
            IGenerateIssueId issueIds,
            IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator)
        {
            _projectIdGenerator = projectIdGenerator;
            _commands = commands;
            _readModel = readModel;
            _issueIds = issueIds;
            _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
        }

        [HttpGet]
        public async Task<ActionResult> List()
        {
            var projects = await _readModel.Query(new ProjectsQuery(Request.GetUserId(), null, null));
            return Ok(projects);
        }

        [HttpPost]
        public async Task<ActionResult> Create(CreateProjectModel model)
        {
            // An empty string counts as no title, the same as null; this flag decides both the
            // invitation id below and which create command is sent.
            var hasTitle = !string.IsNullOrEmpty(model.Title);

            // A client-supplied id wins; the generator runs only when the model has none.
            var id = model.Id ?? _projectIdGenerator.GenerateNext();

            var issueId = model.IssueId ?? _issueIds.GenerateNext();

            // An invitation id is generated only when there is a title and the workgroup has an Id
            // value; the == true comparison turns a missing Workgroup into false. Example: Title
            // "Plan" with Workgroup { Id = null } gets no generated invitation id.
            var issueAssigneeInvitationId = hasTitle && model.Workgroup?.Id.HasValue == true
                ? _issueAssigneeInvitationIdGenerator.GenerateNext()
                : (Id<IssueAssigneeInvitation>)(string)null;

            // Splitting takes precedence: when a source project id is given, the title and
            // workgroup are ignored, and SplitProject receives the new id, the source id and
            // issueId.
            if (model.SplitFromProjectId != null)
            {
                var commandId = await _commands.SendAsync(new SplitProject(id, model.SplitFromProjectId.Value, issueId, UserId));

                return CommandAccepted(commandId, new
                {
                    id,
                    issueId,
                    issueAssigneeInvitationId
                });
            }

            if (hasTitle)
            {
                // The management mode is read only on the title path, to decide whether the new
                // issue is personal.
                var managementModeData = await _readModel.Query(new IssuesManagementModeQuery(UserId));

                // True only when the read model returns data whose current mode string equals
                // Simple's name; a null result makes this compare null with a string, which is
                // false.
                var personal = managementModeData?.CurrentManagementMode == ManagementMode.Simple.ToString();

                // The new issue's data travels inside the project command. WorkgroupData is built
                // whenever the model has a Workgroup, even one whose Id is null, whereas the
                // invitation id above also required that Id.
                var apiCommandId = await _commands.SendAsync(new CreateProjectForNewIssue(
                    id,
                    UserId,
                    new CreateProjectForNewIssue.IssueData(
                        issueId,
                        model.Title,
                        personal,
                        model.Workgroup != null ? new CreateProjectForNewIssue.IssueData.WorkgroupData(model.Workgroup.Id, model.Workgroup.SectionId) : null,
                        issueAssigneeInvitationId)));

                return CommandAccepted(apiCommandId, new
                {
                    id,
                    issueId,
                    issueAssigneeInvitationId
                });
            }

            // Fallback when there is neither a split source nor a title: the project is created
            // for issueId, which is either client-given or freshly generated.
            var commandWithExistingIssueId = await _commands.SendAsync(new CreateProjectForExistingIssue(
                id,
                issueId,
                UserId));

            return CommandAccepted(commandWithExistingIssueId, new
            {
                id,
                issueId,
                issueAssigneeInvitationId
            });
        }

        [HttpPost("transfer")]
        public async Task<ActionResult> Transfer(TransferIssueModel model)
        {
            // The comparison uses ?. so that a null model makes both sides null and therefore
            // equal, which yields BadRequest before the model is dereferenced below.
            if (model?.FromProjectId == model?.ToProjectId)
            {
                return BadRequest("Cannot transfer issue between same projects");
            }

            await _commands.SendAsync(new TransferIssueBetweenProjects(
                model.FromProjectId,
                model.ToProjectId,
                model.IssueId,
                UserId));

            // Returns Accepted after dispatch without the command id, unlike the create and update
            // actions.
            return Accepted();
        }

        [HttpDelete("{id}")]
        public async Task<ActionResult> Delete(Id<Project> id)
        {
            // No existence check is made before dispatch; the route value is bound straight to the
            // project id.
            await _commands.SendAsync(new DeleteProject(id, UserId));

            return Accepted();
        }

        [HttpPost("{id}/issues")]
        public async Task<ActionResult> AttachIssue(Id<Project> id, AttachIssueModel model)
        {
            // Only the issue id is taken from the body; the project comes from the route.
            await _commands.SendAsync(new AttachIssueToProject(id, model.IssueId, UserId));

            return Accepted();
        }

        [HttpDelete("{id}/issues/{issueId}")]
        public async Task<ActionResult> DetachIssue(Id<Project> id, Id<Issue> issueId)
        {
            // Both ids come from the route, so detaching needs no request body.
            await _commands.SendAsync(new DetachIssueFromProject(id, issueId, UserId));

            return Accepted();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult> GetDetails(Id<Project> id)
        {
            // A null from the query becomes 404; a project that is found is returned as is.
            var project = await _readModel.Query(new ProjectDetailsQuery(Request.GetUserId(), id));

            return project != null ? Ok(project) : NotFound();
        }

        /// <summary>
        /// Oldest of three Update actions on the same route, marked for API version 13.0. It takes
        /// the V2 model and uses a builder that sets no project id on the issues it creates.
        /// </summary>
        [HttpPut("{id}")]
        [ApiVersion("13.0")]
        [Obsolete]
        public async Task<ActionResult> Update(Id<Project> id, UpdateProjectModelV2 model)
        {
            // Keyed by the client's temporary issue id; the values hold the server ids that are
            // returned to the caller.
            var newIssuesIdsMap = new Dictionary<Id<Issue>, NewIssueIds>();

            // Capacity is one create command per new issue, plus one for the UpdateProject that is
            // always added last.
            var commands = new List<Command>(model.IssuesList.Count(x => x.IsNew) + 1);

            // Create commands are added in list order before UpdateProject, so in the batch each
            // create comes ahead of the project update that references it.
            foreach (var projectIssueData in model.IssuesList.Where(x => x.IsNew))
            {
                // Any new issue without data aborts the whole request with 422. Nothing has been
                // dispatched at that point, because commands are only sent after the loop; ids
                // already generated are simply dropped.
                if (projectIssueData.NewIssueData == null)
                {
                    return UnprocessableEntity($"Missing data for new issue {projectIssueData.IssueId}");
                }

                var issueData = projectIssueData.NewIssueData.Value;

                var newIssueId = _issueIds.GenerateNext();

                // Add throws if two new entries share a client id, so duplicates fail the request
                // instead of being merged.
                newIssuesIdsMap.Add(projectIssueData.IssueId, new NewIssueIds { IssueId = newIssueId });

                Id<IssueAssigneeInvitation>? issueAssigneeInvitationId = default;

                // An invitation is needed when the issue goes to a workgroup or has an assignee,
                // unless that assignee is the caller. Traces: a workgroup Id with no assignee
                // compares null != UserId, so an id is generated; an assignee equal to UserId gets
                // none; neither set gets none.
                if (issueData.Workgroup?.Id is not null || issueData.Assignee is not null)
                {
                    if (issueData.Assignee?.Id != UserId)
                    {
                        issueAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

                        // Stores the invitation id in the same map entry, so the response carries
                        // it next to the new issue id.
                        newIssuesIdsMap[projectIssueData.IssueId].IssueAssigneeInvitationId = issueAssigneeInvitationId;
                    }
                }

                var command = BuildIssueCreateCommand(issueData, newIssueId, issueAssigneeInvitationId);
                
                commands.Add(command);
            }

            // Every submitted row, new or existing, is rewritten: ids and parent ids found in the
            // map become server ids, and others pass through unchanged. Example: new rows tmp1 and
            // tmp2 with parent tmp1 become srvA and srvB with parent srvA; an existing row X with
            // parent Y stays X with parent Y.
            commands.Add(new UpdateProject(
                id,
                model.IssuesList.Select(x => new UpdateProject.IssueData
                {
                    IssueId = newIssuesIdsMap.ContainsKey(x.IssueId) ? newIssuesIdsMap[x.IssueId].IssueId : x.IssueId, 
                    ParentIssueId = x.ParentIssueId != null && newIssuesIdsMap.ContainsKey(x.ParentIssueId.Value) ? newIssuesIdsMap[x.ParentIssueId.Value].IssueId : x.ParentIssueId,
                    SortOrder = x.SortOrder 
                })
                .ToList(),
                                UserId));

            // All commands go out in a single SendAsync call, which returns one command id for the
            // whole batch.
            var commandId = await _commands.SendAsync(commands);

            // The response pairs that command id with the map from client ids to server ids.
            return CommandAccepted(commandId, newIssuesIdsMap);
        }

        /// <summary>
        /// Version 13.1 variant: the same flow as the 13.0 action, but with the V3 model and a
        /// builder that stamps each created issue with this project's id.
        /// </summary>
        [HttpPut("{id}")]
        [ApiVersion("13.1")]
        [Obsolete]
        public async Task<ActionResult> Update(Id<Project> id, UpdateProjectModelV3 model)
        {
            var newIssuesIdsMap = new Dictionary<Id<Issue>, NewIssueIds>();

            var commands = new List<Command>(model.IssuesList.Count(x => x.IsNew) + 1);

            foreach (var projectIssueData in model.IssuesList.Where(x => x.IsNew))
            {
                if (projectIssueData.NewIssueData == null)
                {
                    return UnprocessableEntity($"Missing data for new issue {projectIssueData.IssueId}");
                }

                var issueData = projectIssueData.NewIssueData.Value;

                var newIssueId = _issueIds.GenerateNext();

                newIssuesIdsMap.Add(projectIssueData.IssueId, new NewIssueIds { IssueId = newIssueId });

                Id<IssueAssigneeInvitation>? issueAssigneeInvitationId = default;

                if (issueData.Workgroup?.Id is not null || issueData.Assignee is not null)
                {
                    if (issueData.Assignee?.Id != UserId)
                    {
                        issueAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

                        newIssuesIdsMap[projectIssueData.IssueId].IssueAssigneeInvitationId = issueAssigneeInvitationId;
                    }
                }

                // Passes the route id, so each CreateIssue carries the id of the project it is
                // listed in.
                var command = BuildIssueCreateCommand(issueData, newIssueId, issueAssigneeInvitationId, id);

                commands.Add(command);
            }

            commands.Add(new UpdateProject(
                id,
                model.IssuesList.Select(x => new UpdateProject.IssueData
                {
                    IssueId = newIssuesIdsMap.ContainsKey(x.IssueId) ? newIssuesIdsMap[x.IssueId].IssueId : x.IssueId,
                    ParentIssueId = x.ParentIssueId != null && newIssuesIdsMap.ContainsKey(x.ParentIssueId.Value) ? newIssuesIdsMap[x.ParentIssueId.Value].IssueId : x.ParentIssueId,
                    SortOrder = x.SortOrder
                })
                .ToList(),
                                UserId));

            var commandId = await _commands.SendAsync(commands);

            return CommandAccepted(commandId, newIssuesIdsMap);
        }

        /// <summary>
        /// Variant on the same route with no version attribute. Its flow is identical to the 13.1
        /// action, except that new issues are created with CreateIssueV2.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<ActionResult> UpdateV14(Id<Project> id, UpdateProjectModelV3 model)
        {
            var newIssuesIdsMap = new Dictionary<Id<Issue>, NewIssueIds>();

            var commands = new List<Command>(model.IssuesList.Count(x => x.IsNew) + 1);

            foreach (var projectIssueData in model.IssuesList.Where(x => x.IsNew))
            {
                if (projectIssueData.NewIssueData == null)
                {
                    return UnprocessableEntity($"Missing data for new issue {projectIssueData.IssueId}");
                }

                var issueData = projectIssueData.NewIssueData.Value;

                var newIssueId = _issueIds.GenerateNext();

                newIssuesIdsMap.Add(projectIssueData.IssueId, new NewIssueIds { IssueId = newIssueId });

                Id<IssueAssigneeInvitation>? issueAssigneeInvitationId = default;

                if (issueData.Workgroup?.Id is not null || issueData.Assignee is not null)
                {
                    if (issueData.Assignee?.Id != UserId)
                    {
                        issueAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

                        newIssuesIdsMap[projectIssueData.IssueId].IssueAssigneeInvitationId = issueAssigneeInvitationId;
                    }
                }

                // CreateIssueV2 additionally records whether the assignee and the requester are
                // virtual users.
                var command = BuildIssueCreateCommandV2(issueData, newIssueId, issueAssigneeInvitationId, id);

                commands.Add(command);
            }

            commands.Add(new UpdateProject(
                id,
                model.IssuesList.Select(x => new UpdateProject.IssueData
                {
                    IssueId = newIssuesIdsMap.ContainsKey(x.IssueId) ? newIssuesIdsMap[x.IssueId].IssueId : x.IssueId,
                    ParentIssueId = x.ParentIssueId != null && newIssuesIdsMap.ContainsKey(x.ParentIssueId.Value) ? newIssuesIdsMap[x.ParentIssueId.Value].IssueId : x.ParentIssueId,
                    SortOrder = x.SortOrder
                })
                .ToList(),
                                UserId));

            var commandId = await _commands.SendAsync(commands);

            return CommandAccepted(commandId, newIssuesIdsMap);
        }

        /// <summary>
        /// Maps a V2 issue payload to CreateIssue. Fields the model does not supply are fixed: no
        /// infinite delay, no cycle, an empty checklist, the caller as creator and the current
        /// application time as creation time. The requester comes from PendingRequester, and no
        /// project id is set.
        /// </summary>
        [Obsolete]
        private CreateIssue BuildIssueCreateCommand(
            UpdateProjectModelV2.IssueData issueData,
            Id<Issue> issueId,
            Id<IssueAssigneeInvitation>? invitationId)
        {
            return new CreateIssue
            {
                Id = issueId,
                Title = issueData.Title,
                InfiniteDelay = false,
                DueDate = issueData.DueDate,
                RemindDate = issueData.RemindDate,
                Description = issueData.DescriptionText,

                AssigneeId = issueData.Assignee?.Id,
                AssigneeAvatarPath = issueData.Assignee?.AvatarPath,
                AssigneeAvatarVariant = issueData.Assignee?.AvatarVariant,
                AssigneeDisplayName = issueData.Assignee?.DisplayName,
                AssigneeEmailAddress = issueData.Assignee?.Email,
                AssigneeOriginalDisplayName = issueData.Assignee?.OriginalDisplayName,

                RequesterId = issueData.PendingRequester?.Id,
                RequesterAvatarPath = issueData.PendingRequester?.AvatarPath,
                RequesterAvatarVariant = issueData.PendingRequester?.AvatarVariant,
                RequesterDisplayName = issueData.PendingRequester?.DisplayName,
                RequesterEmailAddress = issueData.PendingRequester?.Email,
                RequesterOriginalDisplayName = issueData.PendingRequester?.OriginalDisplayName,

                ContextNames = issueData.ContextNames,

                CreatorId = UserId,
                Cycle = null,
                DelayDate = issueData.DelayDate,
                ChecklistItems = new List<IssueChecklistItem>(),
                CreationDateTime = ApplicationTime.UtcNow,
                LifecycleStage = Map(issueData.LifecycleStage),

                // Workgroup
                WorkgroupId = issueData.Workgroup?.Id,
                WorkgroupSectionId = issueData.Workgroup?.SectionId,
                IssueAssigneeInvitationId = invitationId,
                SendToWholeWorkgroup = issueData.WholeWorkgroup
            };
        }

        /// <summary>
        /// Same mapping for the V3 payload, except that the requester is taken from Requester and
        /// the given project id is added.
        /// </summary>
        [Obsolete]
        private CreateIssue BuildIssueCreateCommand(
            UpdateProjectModelV3.IssueData issueData,
            Id<Issue> issueId,
            Id<IssueAssigneeInvitation>? invitationId,
            Id<Project> projectId)
        {
            return new CreateIssue
            {
                Id = issueId,
                Title = issueData.Title,
                InfiniteDelay = false,
                DueDate = issueData.DueDate,
                RemindDate = issueData.RemindDate,
                Description = issueData.DescriptionText,

                AssigneeId = issueData.Assignee?.Id,
                AssigneeAvatarPath = issueData.Assignee?.AvatarPath,
                AssigneeAvatarVariant = issueData.Assignee?.AvatarVariant,
                AssigneeDisplayName = issueData.Assignee?.DisplayName,
                AssigneeEmailAddress = issueData.Assignee?.Email,
                AssigneeOriginalDisplayName = issueData.Assignee?.OriginalDisplayName,

                RequesterId = issueData.Requester?.Id,
                RequesterAvatarPath = issueData.Requester?.AvatarPath,
                RequesterAvatarVariant = issueData.Requester?.AvatarVariant,
                RequesterDisplayName = issueData.Requester?.DisplayName,
                RequesterEmailAddress = issueData.Requester?.Email,
                RequesterOriginalDisplayName = issueData.Requester?.OriginalDisplayName,

                ContextNames = issueData.ContextNames,

                CreatorId = UserId,
                Cycle = null,
                DelayDate = issueData.DelayDate,
                ChecklistItems = new List<IssueChecklistItem>(),
                CreationDateTime = ApplicationTime.UtcNow,
                LifecycleStage = Map(issueData.LifecycleStage),

                // Workgroup
                WorkgroupId = issueData.Workgroup?.Id,
                WorkgroupSectionId = issueData.Workgroup?.SectionId,
                IssueAssigneeInvitationId = invitationId,
                SendToWholeWorkgroup = issueData.WholeWorkgroup,

                // Project
                ProjectId = projectId
            };
        }

        /// <summary>
        /// Same mapping as the V3 builder but producing CreateIssueV2. The virtual-user flags
        /// default to false when no assignee or requester is given.
        /// </summary>
        private CreateIssueV2 BuildIssueCreateCommandV2(
            UpdateProjectModelV3.IssueData issueData,
            Id<Issue> issueId,
            Id<IssueAssigneeInvitation>? invitationId,
            Id<Project> projectId)
        {
            return new CreateIssueV2
            {
                Id = issueId,
                Title = issueData.Title,
                InfiniteDelay = false,
                DueDate = issueData.DueDate,
                RemindDate = issueData.RemindDate,
                Description = issueData.DescriptionText,

                AssigneeId = issueData.Assignee?.Id,
                AssigneeAvatarPath = issueData.Assignee?.AvatarPath,
                AssigneeAvatarVariant = issueData.Assignee?.AvatarVariant,
                AssigneeDisplayName = issueData.Assignee?.DisplayName,
                AssigneeEmailAddress = issueData.Assignee?.Email,
                AssigneeOriginalDisplayName = issueData.Assignee?.OriginalDisplayName,
                AssigneeIsVirtual = issueData.Assignee?.IsVirtualUser ?? false,

                RequesterId = issueData.Requester?.Id,
                RequesterAvatarPath = issueData.Requester?.AvatarPath,
                RequesterAvatarVariant = issueData.Requester?.AvatarVariant,
                RequesterDisplayName = issueData.Requester?.DisplayName,
                RequesterEmailAddress = issueData.Requester?.Email,
                RequesterOriginalDisplayName = issueData.Requester?.OriginalDisplayName,
                RequesterIsVirtual = issueData.Requester?.IsVirtualUser ?? false,

                ContextNames = issueData.ContextNames,

                CreatorId = UserId,
                Cycle = null,
                DelayDate = issueData.DelayDate,
                ChecklistItems = new List<IssueChecklistItem>(),
                CreationDateTime = ApplicationTime.UtcNow,
                LifecycleStage = Map(issueData.LifecycleStage),

                // Workgroup
                WorkgroupId = issueData.Workgroup?.Id,
                WorkgroupSectionId = issueData.Workgroup?.SectionId,
                IssueAssigneeInvitationId = invitationId,
                SendToWholeWorkgroup = issueData.WholeWorkgroup,

                // Project
                ProjectId = projectId
            };
        }

        /// <summary>
        /// Converts the model's lifecycle stage to the domain type by casting its value, so the
        /// result depends on both types sharing the same values; null stays null.
        /// </summary>
        private TaskManager.Domain.IssueLifecycles.IssueLifecycleStage? Map(IssueLifecycleStage? modelLifecycleStage)
        {
            return modelLifecycleStage == null ? null : (TaskManager.Domain.IssueLifecycles.IssueLifecycleStage)modelLifecycleStage.Value;
        }

        /// <summary>
        /// For each new issue, holds the server-side ids sent back in the update response; the
        /// invitation id stays null when no invitation was needed.
        /// </summary>
        private class NewIssueIds
        {
            public Id<Issue> IssueId { get; set; }
            public Id<IssueAssigneeInvitation>? IssueAssigneeInvitationId { get; set; }
        }
    }
}
