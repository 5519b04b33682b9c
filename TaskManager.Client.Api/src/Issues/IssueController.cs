/*
 * Serves HTTP endpoints under "issues" that read issue data from a read model and turn each
 * request into a command sent through a dispatcher. The create endpoints build a create command
 * from the request model, generate any ids the client left out, and pass the title through a
 * per-user parameter recognition engine, whose results can overwrite or fill command fields before
 * dispatch. Most edit endpoints wrap the route id and the caller's user id in one command, and
 * several also stamp ApplicationTime.UtcNow. Cloning reads the source issue, copies its
 * attachments under new ids through a duplication service, then dispatches the duplicate command
 * and returns the new ids and URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Application.Issues;
using TaskManager.Common;
using static TaskManager.Common.EntityIdentifiers;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Types;
using TaskManager.Domain;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;
using Attachment = TaskManager.Domain.Issues.Attachment;
using CycleType = TaskManager.Application.Issues.CycleType;
using ExternalLinkType = TaskManager.Domain.Issues.ExternalLinkType;
using SetIssueDelayDate = TaskManager.Application.Issues.SetIssueDelayDate;
using Issue = TaskManager.ReadModel.Issues.Contract.IssueData;
using Summary = TaskManager.Application.Issues.Summary;
using IssueLifecycleStage = TaskManager.Domain.IssueLifecycles.IssueLifecycleStage;
using System.Diagnostics.CodeAnalysis;
using TaskManager.Client.Api.Issues.Models;
using Microsoft.AspNetCore.Http;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueSummaries;
using IssueSummaryStatus = TaskManager.ReadModel.IssueSummaries.IssueSummaryStatus;
using IssueData = TaskManager.ReadModel.Issues.Contract.IssueData;
using ActivitiesSeen = TaskManager.Application.Issues.ActivitiesSeen;

namespace TaskManager.Client.Api.Issues
{
    using Infrastructure = TaskManager.Infrastructure;

    /// <summary>
    /// Every route here is relative to "issues". Handlers take the acting user from the base
    /// controller, as UserId or Request.GetUserId(), and put it into each command as creator or
    /// editor.
    /// </summary>
    [Route("issues")]
    public class IssueController : UserSpecificController
    {
        /// <summary>
        /// Injected in the constructor but not read by any shown action.
        /// </summary>
        private readonly UserProfile _userProfile;
        private readonly IReadModel _readModel;
        /// <summary>
        /// Dispatcher for every write. SendAsync's result is passed on only by the create
        /// endpoints, through CommandAccepted.
        /// </summary>
        private readonly IDispatchCommand _commands;
        private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;
        /// <summary>
        /// Produces numeric attachment ids through Next(). The clone action uses these ids for both
        /// the recording and the copied attachments.
        /// </summary>
        private readonly IGenerateIdentifier _attachmentsIdGenerator;
        private readonly IGenerateIssueSummaryId _summaryIdGenerator;
        /// <summary>
        /// The clone action uses this generator, while the create builders use _checklistItemIds
        /// below.
        /// </summary>
        private readonly IGenerateChecklistItemId _checklistItemIdGenerator;
        private readonly IGenerateIssueId _issueIds;
        private readonly IGenerateChecklistItemId _checklistItemIds;
        private readonly IGenerateCycleId _cycleIds;
        /// <summary>
        /// Gives a recognition engine for one user and one engine choice. Both create builders call
        /// it before they build the command.
        /// </summary>
        private readonly ICreateIssueParametersRecognitionEngine _issueParametersRecognitionEngineFactory;
        /// <summary>
        /// Copies stored attachment content from one issue to another, using a map from old ids to
        /// new ids.
        /// </summary>
        private readonly IAttachmentsDuplicationService _attachmentsDuplicationService;
        /// <summary>
        /// Together with _issueRecordingUrlGenerator, this builds URLs for the cloned issue only,
        /// keyed by attachment id, user id and issue id.
        /// </summary>
        private readonly ICreateAttachmentThumbnailUrl _attachmentThumbnailsUrlGenerator;
        private readonly ICreateIssueRecordingUrl _issueRecordingUrlGenerator;
        private readonly IHostEnvironment _environment;

        /// <summary>
        /// Only stores the injected services. Any per-request state comes from the base controller.
        /// </summary>
        public IssueController(UserProfile userProfile, IGenerateIssueId issueIds, IGenerateChecklistItemId checklistItemIds, IGenerateCycleId cycleIds, IReadModel readModel, IDispatchCommand commands, IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator, IGenerateIdentifier attachmentsIdGenerator, IGenerateIssueSummaryId summaryIdGenerator, IGenerateChecklistItemId checklistItemIdGenerator, ICreateIssueParametersRecognitionEngine issueParametersRecognitionEngineFactory, IAttachmentsDuplicationService attachmentsDuplicationService, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, ICreateIssueRecordingUrl issueRecordingUrlGenerator, IHostEnvironment environment)
        {
            _userProfile = userProfile;
            _readModel = readModel;
            _commands = commands;
            _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
            _attachmentsIdGenerator = attachmentsIdGenerator;
            _summaryIdGenerator = summaryIdGenerator;
            _checklistItemIdGenerator = checklistItemIdGenerator;
            _issueParametersRecognitionEngineFactory = issueParametersRecognitionEngineFactory;
            _attachmentsDuplicationService = attachmentsDuplicationService;
            _attachmentThumbnailsUrlGenerator = attachmentThumbnailsUrlGenerator;
            _issueRecordingUrlGenerator = issueRecordingUrlGenerator;
            _environment = environment;
            _issueIds = issueIds;
            _checklistItemIds = checklistItemIds;
            _cycleIds = cycleIds;
        }

        /// <summary>
        /// Returns 404 when the read model finds no issue for this user and id, otherwise 200 with
        /// the query result as it is.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<ActionResult> Details(Id<Domain.Issues.Issue> id)
        {
            // The query is scoped to the calling user, so a null result covers both a missing
            // issue and one this user cannot get through the query.
            var issue = await _readModel.Query(new IssueDataQuery(Request.GetUserId(), id.Value));

            if (issue == null)
            {
                return NotFound();
            }

            return Ok(issue);
        }

        /// <summary>
        /// Marked obsolete and mapped to API versions 13.0 and 13.1. It takes the same model as
        /// CreateV14 but goes through CreateIssueCore, which builds the older CreateIssue command.
        /// </summary>
        [Obsolete]
        [HttpPost]
        [ApiVersion("13.0")]
        [ApiVersion("13.1")]
        public async Task<ActionResult> CreateVNext(CreateIssueModelV3 model, CancellationToken cancellationToken, [FromQuery] IssueCreateSource source = IssueCreateSource.Default, [FromQuery] Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine = Infrastructure.Recognition.Issues.Parameters.RecognitionEngine.Default)
        {
            // Validation failures go back as 400 with the model state, and nothing is dispatched
            // or generated.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Outside production, a title that contains the fixed phrase after lowercasing throws
            // on purpose, so error handling can be exercised end to end. ToLower assumes Title is
            // not null here.
            if (!_environment.IsProduction() && model.Title.ToLower().Contains("błąd przy zakładaniu zadania"))
            {
                throw new Exception("Error by design");
            }

            // WholeWorkgroup is passed on separately and ends up in the command's
            // SendToWholeWorkgroup.
            return await CreateIssueCore(model, model.WholeWorkgroup, parametersRecognitionEngine, source, cancellationToken);
        }

        /// <summary>
        /// It differs from CreateVNext only in building CreateIssueV2, which also carries the
        /// virtual-user flags and the workgroup context names.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CreateV14(CreateIssueModelV3 model, CancellationToken cancellationToken, [FromQuery] IssueCreateSource source = IssueCreateSource.Default, [FromQuery] Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine = Infrastructure.Recognition.Issues.Parameters.RecognitionEngine.Default)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (!_environment.IsProduction() && model.Title.ToLower().Contains("błąd przy zakładaniu zadania"))
            {
                throw new Exception("Error by design");
            }

            // Builds the command first, so every generated id already exists when the response
            // echoes it.
            var command = await BuildIssueCreateCommandV2(model, model.WholeWorkgroup, parametersRecognitionEngine, source, cancellationToken);
            var id = await _commands.SendAsync(command);
            // The response echoes the command after recognition. The title, due date, reminder,
            // description and assignee can therefore differ from what the client sent. Checklist
            // ids are listed by SortOrder: items with SortOrder 2 then 1 give the id of the
            // SortOrder 1 item first.
            return CommandAccepted(id, new
            {
                Id = command.Id.ToString(),
                ChecklistItems = command.ChecklistItems?.OrderBy(x => x.SortOrder).Select(x => x.Id.ToString()) ?? Enumerable.Empty<string>(),
                command.IssueAssigneeInvitationId,
                command.Title,
                command.Description,
                command.AssigneeId,
                command.DueDate,
                command.RemindDate,
                command.ProjectId
            });
        }

        /// <summary>
        /// Public, but it has no HTTP attribute. CreateVNext calls it directly. The dispatch and
        /// response are the same as in CreateV14, but built from a CreateIssue command.
        /// </summary>
        [Obsolete]
        public async Task<ActionResult> CreateIssueCore(ICreateIssueModel model, bool sendToWholeWorkgroup, Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine, IssueCreateSource createSource, CancellationToken cancellationToken)
        {
            // Recognition and id generation run inside the builder, before anything is dispatched.
            var command = await BuildIssueCreateCommand(model, sendToWholeWorkgroup, parametersRecognitionEngine, createSource, cancellationToken);
            var id = await _commands.SendAsync(command);
            return CommandAccepted(id, new
            {
                Id = command.Id.ToString(),
                ChecklistItems = command.ChecklistItems?.OrderBy(x => x.SortOrder).Select(x => x.Id.ToString()) ?? Enumerable.Empty<string>(),
                command.IssueAssigneeInvitationId,
                command.Title,
                command.Description,
                command.AssigneeId,
                command.DueDate,
                command.RemindDate,
                command.ProjectId
            });
        }

        /// <summary>
        /// Builds the older CreateIssue command. The steps match BuildIssueCreateCommandV2 except
        /// that this command has no virtual-user flags and no workgroup context names.
        /// </summary>
        [Obsolete]
        private async Task<CreateIssue> BuildIssueCreateCommand(ICreateIssueModel model, bool sendToWholeWorkgroup, Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine, IssueCreateSource createSource, CancellationToken cancellationToken)
        {
            // A client-supplied id is kept, so a retried request with the same id targets the same
            // issue. Otherwise a fresh id is generated.
            var issueId = model.Id ?? _issueIds.GenerateNext();
            // The engine is created per call for the current user, with empty context parameters
            // and the engine chosen in the query string.
            var parametersRecognition = await _issueParametersRecognitionEngineFactory.CreateForUser(Request.GetUserId(), Infrastructure.Recognition.Issues.Parameters.RecognitionContextParams.Empty, parametersRecognitionEngine);
            // Only the title is given to recognition, as a single text input. The description is
            // not analysed.
            var recognitionResult = await parametersRecognition.RecognizeParameters(issueId, new Infrastructure.Recognition.Issues.Parameters.TextLines(model.Title), cancellationToken);

            // Each item gets a newly generated id, so client ids are not used. A null or empty
            // list leaves an empty list, never null.
            var checklistItems = new List<IssueChecklistItem>();
            if (model.ChecklistItems?.Any() == true)
            {
                foreach (var checklistItem in model.ChecklistItems)
                {
                    checklistItems.Add(new IssueChecklistItem
                    {
                        Id = _checklistItemIds.GenerateNext(),
                        SortOrder = checklistItem.SortOrder,
                        IsChecked = checklistItem.IsChecked,
                        Title = checklistItem.Title
                    });
                }
            }

            Id<IssueAssigneeInvitation>? issueAssigneeInvitationId = null;
            // An invitation id is made when there is a workgroup or an assignee, unless the
            // assignee is the caller. A workgroup with no assignee gives null != UserId, so an id
            // is made. Self-assignment makes none. Neither workgroup nor assignee also makes none.
            if ((model.Workgroup?.Id != null || model.Assignee != null) && model.Assignee?.Id != UserId)
            {
                issueAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();
            }

            // A cycle gets a new cycle id, and its type is mapped by number. Each attachment Id is
            // parsed with long.Parse, so a non-numeric id throws FormatException and the request
            // fails before dispatch. Uploaded is the inverse of IsLoading.
            var command = new CreateIssue
            {
                Id = issueId,
                Title = model.Title,
                InfiniteDelay = model.InfiniteDelay,
                DueDate = model.DueDate,
                RemindDate = model.RemindDate,
                Description = model.DescriptionText,
                AssigneeId = model.Assignee?.Id,
                AssigneeDisplayName = model.Assignee?.DisplayName,
                AssigneeOriginalDisplayName = model.Assignee?.OriginalDisplayName,
                AssigneeEmailAddress = model.Assignee?.Email,
                AssigneeAvatarPath = model.Assignee?.AvatarPath,
                AssigneeAvatarVariant = model.Assignee?.AvatarVariant,
                RequesterId = model.Requester?.Id,
                RequesterDisplayName = model.Requester?.DisplayName,
                RequesterOriginalDisplayName = model.Requester?.OriginalDisplayName,
                RequesterEmailAddress = model.Requester?.Email,
                RequesterAvatarPath = model.Requester?.AvatarPath,
                RequesterAvatarVariant = model.Requester?.AvatarVariant,
                ContextNames = model.ContextNames,
                CreatorId = UserId,
                Cycle = model.Cycle != null
                    ? new CycleSettings
                    {
                        CycleId = _cycleIds.GenerateNext(),
                        CycleType = Map(model.Cycle.CycleType),
                        DayOfMonth = model.Cycle?.DayOfMonth,
                        DaysOfWeek = model.Cycle.DaysOfWeek,
                        FirstDayOfMonth = model.Cycle.FirstDayOfMonth,
                        LastDayOfMonth = model.Cycle.LastDayOfMonth,
                        MonthOfYear = model.Cycle.MonthOfYear,
                        Interval = model.Cycle.Interval,
                        DueDateShift = model.Cycle.DueDateShift,
                        DueDateInAMonth = model.Cycle.DueDateInAMonth
                    }
                    : null,
                DelayDate = model.DelayDate,
                ChecklistItems = checklistItems,
                CreationDateTime = ApplicationTime.UtcNow,
                LifecycleStage = Map(model.LifecycleStage),
                WorkgroupId = model.Workgroup?.Id,
                WorkgroupSectionId = model.Workgroup?.SectionId,
                IssueAssigneeInvitationId = issueAssigneeInvitationId,
                RecordingAttachmentId = model.DescriptionRecording?.AttachmentId,
                DescriptionTranscription = model.DescriptionTranscription != null
                    ? new DescriptionTranscription()
                    {
                        Text = model.DescriptionTranscription.Text  ,
                    }
                    : null,
                ProjectId = model.ProjectId,
                SummaryId = model.SummaryId,
                Attachments = model.Attachments?.Select(x => new AttachmentData
                {
                    Id = long.Parse(x.Id),
                    Name = x.Name,
                    IsThumbnailAvailable = x.ThumbnailAvailable,
                    AuthorId = x.CollaboratorUserId,
                    Extension = x.Extension,
                    Size = x.Size,
                    Uploaded = !x.IsLoading
                }).ToArray(),
                CreateSource = createSource,
                SendToWholeWorkgroup = sendToWholeWorkgroup
            };

            // When recognition succeeds, the title is always replaced. The description, due date
            // and reminder are filled only where the client left them null.
            if (recognitionResult.Recognized)
            {
                var recognizedParameters = recognitionResult.Parameters;

                command.Title = recognizedParameters.Title;
                // The ??= operator keeps a client value. A request with a due date keeps it even
                // when the title names another date.
                command.Description ??= recognizedParameters.Description;
                command.DueDate ??= recognizedParameters.DueDate?.ToDateTime();
                command.RemindDate ??= recognizedParameters.Reminder;

                // Only AssigneeId is replaced. The display name, email and avatar fields keep
                // whatever the model sent, including null.
                if (recognizedParameters.Assignee != null)
                {
                    command.AssigneeId = recognizedParameters.Assignee.UserId;
                }
            }

            return command;
        }

        /// <summary>
        /// Same flow as BuildIssueCreateCommand: resolve the id, run recognition on the title,
        /// create checklist ids, decide on an invitation, build the command, then apply the
        /// recognized parameters.
        /// </summary>
        private async Task<Application.Issues.CreateIssueV2> BuildIssueCreateCommandV2(ICreateIssueModel model, bool sendToWholeWorkgroup, Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine, IssueCreateSource createSource, CancellationToken cancellationToken)
        {
            // A client-supplied id wins over a generated one, as in the older builder.
            var issueId = model.Id ?? _issueIds.GenerateNext();
            var parametersRecognition = await _issueParametersRecognitionEngineFactory.CreateForUser(Request.GetUserId(), Infrastructure.Recognition.Issues.Parameters.RecognitionContextParams.Empty, parametersRecognitionEngine);
            var recognitionResult = await parametersRecognition.RecognizeParameters(issueId, new Infrastructure.Recognition.Issues.Parameters.TextLines(model.Title), cancellationToken);

            var checklistItems = new List<IssueChecklistItem>();
            if (model.ChecklistItems?.Any() == true)
            {
                foreach (var checklistItem in model.ChecklistItems)
                {
                    checklistItems.Add(new IssueChecklistItem
                    {
                        Id = _checklistItemIds.GenerateNext(),
                        SortOrder = checklistItem.SortOrder,
                        IsChecked = checklistItem.IsChecked,
                        Title = checklistItem.Title
                    });
                }
            }

            // Same rule as the older builder. The invitation id exists only when a workgroup or
            // assignee is present and the assignee is not the caller.
            Id<IssueAssigneeInvitation>? issueAssigneeInvitationId = null;
            if ((model.Workgroup?.Id != null || model.Assignee != null) && model.Assignee?.Id != UserId)
            {
                issueAssigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();
            }

            // AssigneeIsVirtual and RequesterIsVirtual default to false when there is no person or
            // no flag. WorkgroupContextNames goes only into this command.
            var command = new Application.Issues.CreateIssueV2
            {
                Id = issueId,
                Title = model.Title,
                InfiniteDelay = model.InfiniteDelay,
                DueDate = model.DueDate,
                RemindDate = model.RemindDate,
                Description = model.DescriptionText,
                AssigneeId = model.Assignee?.Id,
                AssigneeDisplayName = model.Assignee?.DisplayName,
                AssigneeOriginalDisplayName = model.Assignee?.OriginalDisplayName,
                AssigneeEmailAddress = model.Assignee?.Email,
                AssigneeAvatarPath = model.Assignee?.AvatarPath,
                AssigneeAvatarVariant = model.Assignee?.AvatarVariant,
                AssigneeIsVirtual = model.Assignee?.IsVirtualUser ?? false,
                RequesterId = model.Requester?.Id,
                RequesterDisplayName = model.Requester?.DisplayName,
                RequesterOriginalDisplayName = model.Requester?.OriginalDisplayName,
                RequesterEmailAddress = model.Requester?.Email,
                RequesterAvatarPath = model.Requester?.AvatarPath,
                RequesterAvatarVariant = model.Requester?.AvatarVariant,
                RequesterIsVirtual = model.Requester?.IsVirtualUser ?? false,
                ContextNames = model.ContextNames,
                WorkgroupContextNames = model.WorkgroupContextNames,
                CreatorId = UserId,
                Cycle = model.Cycle != null
                    ? new CycleSettings
                    {
                        CycleId = _cycleIds.GenerateNext(),
                        CycleType = Map(model.Cycle.CycleType),
                        DayOfMonth = model.Cycle?.DayOfMonth,
                        DaysOfWeek = model.Cycle.DaysOfWeek,
                        FirstDayOfMonth = model.Cycle.FirstDayOfMonth,
                        LastDayOfMonth = model.Cycle.LastDayOfMonth,
                        MonthOfYear = model.Cycle.MonthOfYear,
                        Interval = model.Cycle.Interval,
                        DueDateShift = model.Cycle.DueDateShift,
                        DueDateInAMonth = model.Cycle.DueDateInAMonth
                    }
                    : null,
                DelayDate = model.DelayDate,
                ChecklistItems = checklistItems,
                CreationDateTime = ApplicationTime.UtcNow,
                LifecycleStage = Map(model.LifecycleStage),
                WorkgroupId = model.Workgroup?.Id,
                WorkgroupSectionId = model.Workgroup?.SectionId,
                IssueAssigneeInvitationId = issueAssigneeInvitationId,
                RecordingAttachmentId = model.DescriptionRecording?.AttachmentId,
                DescriptionTranscription = model.DescriptionTranscription != null
                    ? new DescriptionTranscription()
                    {
                        Text = model.DescriptionTranscription.Text  ,
                    }
                    : null,
                ProjectId = model.ProjectId,
                SummaryId = model.SummaryId,
                Attachments = model.Attachments?.Select(x => new AttachmentData
                {
                    Id = long.Parse(x.Id),
                    Name = x.Name,
                    IsThumbnailAvailable = x.ThumbnailAvailable,
                    AuthorId = x.CollaboratorUserId,
                    Extension = x.Extension,
                    Size = x.Size,
                    Uploaded = !x.IsLoading
                }).ToArray(),
                CreateSource = createSource,
                SendToWholeWorkgroup = sendToWholeWorkgroup
            };

            // Runs after the command is built, so recognized values take priority only over fields
            // the client left null, except Title and AssigneeId, which are overwritten.
            if (recognitionResult.Recognized)
            {
                var recognizedParameters = recognitionResult.Parameters;

                command.Title = recognizedParameters.Title;
                command.Description ??= recognizedParameters.Description;
                command.DueDate ??= recognizedParameters.DueDate?.ToDateTime();
                command.RemindDate ??= recognizedParameters.Reminder;

                if (recognizedParameters.Assignee != null)
                {
                    command.AssigneeId = recognizedParameters.Assignee.UserId;
                }
            }

            return command;
        }

        /// <summary>
        /// Dispatches only. No result is returned, and the command handler applies any checks.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/setInfiniteDelay")]
        public async Task InfiniteDelay(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new SetIssueInfiniteDelay { IssueId = issuedId, EditorId = UserId });
        }

        /// <summary>
        /// Kept so the route still resolves. It dispatches nothing and returns the base
        /// controller's Deprecated result.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/markAsSeen")]
        public ActionResult MarkAsSeen(Id<Domain.Issues.Issue> issuedId)
        {
            return Deprecated();
        }

        /// <summary>
        /// Also retired. The model is bound but not used.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/changes/acknowledge")]
        public ActionResult AcknowledgeChanges(Id<Domain.Issues.Issue> issuedId, AcknowledgeChangesModel model)
        {
            return Deprecated();
        }

        /// <summary>
        /// Two routes lead here. Without a body, or with a null LastSeenAt, the seen time is the
        /// server's current time.
        /// </summary>
        [HttpPut("{issuedId}/activitiesSeen")]
        [HttpPut("{issuedId}/activities/seen/last")]
        public async Task ActivitiesSeen(Id<Domain.Issues.Issue> issuedId, [CanBeNull] LastSeenActivityModel model = null)
        {
            var activitiesSeen = new ActivitiesSeen
            {
                IssueId = issuedId,
                UserId = UserId,
                ActivitiesSeenAt = model?.LastSeenAt ?? ApplicationTime.UtcNow
            };
            await _commands.SendAsync(activitiesSeen);
        }

        /// <summary>
        /// Reuses the invitation id the read model holds for this issue if there is one, otherwise
        /// generates one. It returns that id so the caller gets the id placed in the command.
        /// </summary>
        [HttpDelete("{issuedId}/delegation/assignee")]
        public async Task<ActionResult> DismissAssignee(Id<Domain.Issues.Issue> issuedId)
        {
            // The read model returns the stored id as a string, and null when there is none.
            var assigneeInvitationId = await _readModel.Query(new GetIssueAssigneeInvitationId(issuedId));
            // Parse converts the stored string back to a typed id. A stored value it cannot parse
            // would make this request fail before dispatch.
            var invitationId = assigneeInvitationId != null
                ? Id<IssueAssigneeInvitation>.Parse(assigneeInvitationId)
                : _issueAssigneeInvitationIdGenerator.GenerateNext();

            await _commands.SendAsync(new Application.Issues.DismissAssignee
            {
                Id = issuedId,
                EditorId = UserId,
                NewIssueAssigneeInvitationId = invitationId
            });

            return Ok(new
            {
                issueAssigneeInvitationId = invitationId
            });
        }

        /// <summary>
        /// Sends only the issue id and the editor. The command handler works out what to undo.
        /// </summary>
        [HttpDelete]
        [Route("{issuedId}/delegation")]
        public async Task RevertDelegation(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new RevertDelegation
            {
                Id = issuedId,
                EditorId = UserId
            });
        }

        /// <summary>
        /// Stamps the removal time on the server, not the client.
        /// </summary>
        [HttpDelete]
        [Route("{issuedId}/delayDate")]
        public async Task RemoveDelayToDate(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new Application.Issues.RemoveIssueDelay()
            {
                EditorId = UserId,
                Id = issuedId,
                DelayRemovedAt = ApplicationTime.UtcNow
            });
        }

        /// <summary>
        /// Carries no timestamp, unlike the delay removal above.
        /// </summary>
        [HttpDelete]
        [Route("{issuedId}/dueDate")]
        public async Task RemoveDueDate(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new Application.Issues.RemoveIssueDueDate()
            {
                EditorId = UserId,
                Id = issuedId
            });
        }

        /// <summary>
        /// Like RemoveDueDate, the command carries only the editor and the issue.
        /// </summary>
        [HttpDelete]
        [Route("{issuedId}/remindDate")]
        public async Task RemoveRemindDate(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new Application.Issues.RemoveIssueReminder()
            {
                EditorId = UserId,
                Id = issuedId
            });
        }

        /// <summary>
        /// The resolution time is server time at dispatch.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/resolve")]
        public async Task Resolve(Id<Domain.Issues.Issue> issuedId)
        {
            await _commands.SendAsync(new Application.Issues.ResolveIssue()
            {
                EditorId = UserId,
                Id = issuedId,
                ResolvedAt = ApplicationTime.UtcNow
            });
        }

        /// <summary>
        /// The delay date comes from the body as given. No time of setting is recorded.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/delayDate")]
        public async Task SetDelay(Id<Domain.Issues.Issue> issuedId, SetIssueDelayModel model)
        {
            await _commands.SendAsync(new SetIssueDelayDate
            {
                EditorId = UserId,
                Id = issuedId,
                DelayDate = model.DelayDate
            });
        }

        /// <summary>
        /// Sends the new due date and the server time it was set.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/dueDate")]
        public async Task SetDueDate(Id<Domain.Issues.Issue> issuedId, SetIssueDueDateModel model)
        {
            await _commands.SendAsync(new Application.Issues.SetIssueDueDate()
            {
                EditorId = UserId,
                Id = issuedId,
                DueDate = model.DueDate,
                SetAtDate = ApplicationTime.UtcNow
            });
        }

        /// <summary>
        /// Reminder and ReminderSetAt follow the same pattern as SetDueDate.
        /// </summary>
        [HttpPut]
        [Route("{issuedId}/remindDate")]
        public async Task SetRemindDate(Id<Domain.Issues.Issue> issuedId, SetIssueReminderModel model)
        {
            await _commands.SendAsync(new Application.Issues.SetIssueReminderDate()
            {
                EditorId = UserId,
                Id = issuedId,
                Reminder = model.RemindDate,
                ReminderSetAt = ApplicationTime.UtcNow
            });
        }

        /// <summary>
        /// The route id goes straight into the command, and no read-model check runs first.
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        public async Task Delete(Id<Domain.Issues.Issue> id)
        {
            await _commands.SendAsync(new DeleteIssue()
            {
                EditorId = UserId,
                Id = id
            });
        }

        /// <summary>
        /// Builds a copy of an issue for the caller. Attachment content is duplicated before the
        /// command is sent, so the copy's attachment ids already point at copied content when the
        /// issue is created.
        /// </summary>
        [HttpPost]
        [Route("{issueId}/clone")]
        public async Task<ActionResult> DuplicateIssue(Id<Domain.Issues.Issue> issueId, CancellationToken cancellationToken)
        {
            // Returns 404 if the caller cannot see the source issue, and nothing is generated or
            // copied.
            var sourceIssue = await _readModel.Query(new IssueDataQuery(UserId, issueId));
            if (sourceIssue == null)
            {
                return NotFound();
            }

            // The source issue's creator is looked up separately. It becomes the owner on the
            // source side of the attachment copy, while the caller owns the copy.
            var userId = (Id<User>) await _readModel.Query(new IssueCreatorIdQuery(sourceIssue.Data.Id));
            // The new issue id is fixed here, because the attachment copy and the URLs below both
            // need it.
            var createdIssueId = _issueIds.GenerateNext();

            // Maps each source attachment id string to its new id string. The duplication service
            // copies exactly these entries.
            var attachmentIdsMap = new Dictionary<string, string>();

            long? newRecordingId = null;
            // Only the first recording content block is copied. Its attachment gets a new id and
            // is added to the map.
            if (sourceIssue.Data.DescriptionContents
                .FirstOrDefault(x => x is IssueData.RecordingDescriptionContent) is IssueData.RecordingDescriptionContent recordingDescriptionContent)
            {
                newRecordingId = _attachmentsIdGenerator.Next();
                attachmentIdsMap.Add(recordingDescriptionContent.Recording.AttachmentId, newRecordingId.Value.ToString());
            }


            // Dictionary.Add throws on a repeated key. A source attachment id that appears twice,
            // or that equals the recording's id, would end the request here.
            var attachments = new List<Attachment>();
            // Skips attachments still uploading and those that belong to comments, so only
            // finished issue-level attachments are copied.
            foreach (var attachment in sourceIssue.Data.Attachments.Where(x => !x.IsLoading &&
                                                                               !sourceIssue.Data.CommentsAttachments.Select(ca => ca.AttachmentId).Contains(x.Id)))
            {
                var newAttachmentId = _attachmentsIdGenerator.Next();
                attachmentIdsMap.Add(attachment.Id, newAttachmentId.ToString());
                attachments.Add(new Attachment(newAttachmentId, attachment.Name, attachment.ThumbnailAvailable)
                {
                    AuthorUserId = attachment.CollaboratorUserId,
                    Extension = attachment.Extension,
                    Size = attachment.Size,
                    Uploaded = !attachment.IsLoading
                });
            }

            // With no recording and no eligible attachments the map is empty and the duplication
            // service is not called.
            if (attachmentIdsMap.Count > 0)
            {
                // Source side: the original issue and its creator. Target side: the new issue and
                // the caller. The cancellation token is passed only to this call.
                await _attachmentsDuplicationService.DuplicateAttachments(
                    new IAttachmentsService.IssueData
                    {
                        Id = sourceIssue.Data.Id,
                        OwnerId = userId
                    },
                    new IAttachmentsService.IssueData
                    {
                        Id = createdIssueId,
                        OwnerId = UserId
                    }, attachmentIdsMap, cancellationToken);
            }

            // Checklist items get new ids and keep their title and order, but every copied item
            // starts unchecked.
            var checklistItems = new List<IssueChecklistItem>();
            foreach (var checklistItem in sourceIssue.Data.Checklist)
            {
                var checklistItemId = _checklistItemIdGenerator.GenerateNext();
                checklistItems.Add(new IssueChecklistItem
                {
                    Id = checklistItemId,
                    Title = checklistItem.Title,
                    SortOrder = checklistItem.SortOrder,
                    IsChecked = false
                });
            }

            // The summary is copied, under a new id, only when the source summary status is
            // Available. A missing or pending summary leaves it null.
            var summary = (Summary?) null;
            if (sourceIssue.Data.Summary is { Status: IssueSummaryStatus.Available })
            {
                Id<Domain.IssueSummaries.IssueSummary> summaryId = _summaryIdGenerator.GenerateNext();
                summary = new Summary(summaryId, sourceIssue.Data.Summary.Content.Text);
            }

            // Context ids are carried over as they are and retyped to domain ids, so the copy
            // shares the same contexts.
            var contextIds = sourceIssue.Data.Contexts.Select(context => (Id<Domain.Contexts.Context>)context.Id)
                .ToList();
            var workgroupContextIds = sourceIssue.Data.WorkgroupContexts.Select(context => (Id<Domain.WorkgroupContexts.WorkgroupContext>)context.Id)
                .ToList();

            // An invitation id is created whenever the source belongs to a workgroup, whoever the
            // assignee is.
            Id<IssueAssigneeInvitation>? assigneeInvitationId = null;
            if (sourceIssue.Data.WorkgroupId != null)
            {
                assigneeInvitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();
            }

            // Each link gets a new id from Generator. The stored type string goes through
            // Enum.Parse, which throws if it names no ExternalLinkType member.
            var externalLinks = sourceIssue.Data.ExternalLinks
                .Select(x => new Application.Issues.ExternalLink(Generator.Next(),
                    Enum.Parse<ExternalLinkType>(x.Type), x.Url, x.ExternalId,
                    x.CreatorUserId)).ToList();

            // Sends the collected ids and copies. The handler is given the source id to read any
            // other fields it needs.
            await _commands.SendAsync(new DuplicateIssue
            {
                SourceIssueId = issueId,
                CreatedIssueId = createdIssueId,
                CreatorId = UserId,
                CreationDateTime = ApplicationTime.UtcNow,
                AssigneeInvitationId = assigneeInvitationId,
                ContextIds = contextIds,
                WorkgroupContextIds = workgroupContextIds,
                Summary = summary,
                RecordingAttachmentId = newRecordingId,
                Attachments = attachments,
                ChecklistItems = checklistItems,
                ExternalLinks = externalLinks,
            });

            // Sends back every generated id so the client can show the copy without re-reading it.
            // Recording and thumbnail URLs are built for the new issue and the caller. A thumbnail
            // URL is made only where one is available.
            return Ok(new
            {
                IssueId = createdIssueId,
                IssueAssigneeInvitationId = assigneeInvitationId,
                SummaryId = summary?.Id,
                DescriptionRecordingData = newRecordingId.HasValue
                    ? new
                    {
                        AttachmentId = newRecordingId.Value,
                        Url = _issueRecordingUrlGenerator.CreateDescriptionRecordingUrl(newRecordingId.ToString(), UserId, createdIssueId)
                    }
                    : null,
                AttachmentsData = attachments
                    .Select(a => new
                    {
                        Id = a.Id,
                        CollaboratorUserId = a.AuthorUserId,
                        Extension = a.Extension,
                        Name = a.Name,
                        Size = a.Size,
                        IsLoading = !a.Uploaded,
                        ThumbnailUrl = a.ThumbnailAvailable ? _attachmentThumbnailsUrlGenerator.CreateThumbnailUrl(a.Id.ToString(), UserId, createdIssueId) : null,

                    }).ToList(),
                ChecklistItems = checklistItems,
                ExternalLinks = externalLinks.Select(x => new
                {
                    Id = x.Id.ToString(),
                    Url = x.Url,
                    Type = x.Type.ToString(),
                    CreatorUserId = x.CreatorUserId,
                }).ToList(),
            });
        }

        /// <summary>
        /// Casts by underlying value, so each model cycle type maps to the application member with
        /// the same number.
        /// </summary>
        private CycleType Map(Models.CycleType cycleCycleType) => (CycleType)cycleCycleType;

        /// <summary>
        /// Maps the read-model lifecycle stage to the domain one by number, and keeps null as null.
        /// </summary>
        private IssueLifecycleStage? Map(ReadModel.Issues.Views.IssueLifecycleStage? modelLifecycleStage)
        {
            // A missing stage stays null in the create command, and no default stage is chosen
            // here.
            if (modelLifecycleStage == null)
            {
                return null;
            }

            // The numeric cast keeps the value. A number with no matching domain member still
            // passes through unchanged.
            return (IssueLifecycleStage) modelLifecycleStage;
        }
    }
}
