/*
 * Turns free text into proposed parameters for a new issue without creating it. Recognize reserves
 * a fresh issue id, builds a recognizer for the caller and the chosen engine, and runs it over the
 * text with the requested fields. If nothing is recognized, the raw text becomes the title.
 * Otherwise the recognized values are enriched from the read model with the assignee's display
 * name. When asked, it also adds the list the issue would land in, worked out by handing an
 * in-memory RecognizedIssue to IssuesListsFilters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;
using TaskManager.Identity;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.IssuesManagementModes;
using ManagementMode = TaskManager.Domain.IssuesManagementModes.ManagementMode;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Task = System.Threading.Tasks.Task;

namespace TaskManager.Client.Api.Issues;

[Route("issues")]
public class IssueParametersRecognitionController : UserSpecificController
{
    private readonly IGenerateIssueId _issueIds;
    private readonly TaskManager.Common.ReadModel.IReadModel _readModel;
    private readonly ICreateIssueParametersRecognitionEngine _issueParametersRecognitionEngineFactory;
    private readonly IHostEnvironment _environment;
    private readonly IHandleUserLocalTime _userTimeService;

    public IssueParametersRecognitionController(ICreateIssueParametersRecognitionEngine issueParametersRecognitionEngineFactory, IGenerateIssueId issueIds, TaskManager.Common.ReadModel.IReadModel readModel, IHostEnvironment environment, IHandleUserLocalTime userTimeService) : base()
    {
        _issueParametersRecognitionEngineFactory = issueParametersRecognitionEngineFactory;
        _issueIds = issueIds;
        _readModel = readModel;
        _environment = environment;
        _userTimeService = userTimeService;
    }

    [HttpPut("parameters/recognize")]
    public async Task<ActionResult> Recognize(IssueParametersRecognitionRequest model, [Required, FromQuery] TaskManager.Infrastructure.Recognition.Issues.Parameters.RecognitionEngine parametersRecognitionEngine, CancellationToken cancellationToken)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }
        
        // Outside production, text that contains the fixed phrase after lower-casing makes the
        // request throw at once, before an id is generated or recognition runs.
        if (!_environment.IsProduction() && model.Text.ToLower().Contains("błąd od razu")) 
        {
            throw new Exception("Error by design");
        }
        
        // The id is generated before recognition, so both the recognized and the unrecognized
        // response carry it.
        var issueId = _issueIds.GenerateNext();

        var recognizer = await _issueParametersRecognitionEngineFactory.CreateForUser(Request.GetUserId(), RecognitionContextParams.Empty, parametersRecognitionEngine);

        // With no RecognitionFields in the request every field is recognized. With them, Title is
        // copied as given and each unset flag becomes false, so sending only Deadline = true
        // recognizes the deadline plus whatever Title says, and nothing else.
        IRecognizeIssueParameters.RecognitionFields recognitionFields = model.RecognitionFields != null
            ? new IRecognizeIssueParameters.RecognitionFields
            {
                Title = model.RecognitionFields.Title,
                Emoji = model.RecognitionFields.Emoji ?? false,
                Description = model.RecognitionFields.Description ?? false,
                AssigneeId = model.RecognitionFields.AssigneeId ?? false,
                Deadline = model.RecognitionFields.Deadline ?? false,
                Reminder = model.RecognitionFields.Reminder ?? false,
                ProjectId = model.RecognitionFields.ProjectId ?? false
            }
            : IRecognizeIssueParameters.RecognitionFields.All;


        var recognitionResult = await recognizer.RecognizeParameters(issueId, new TextLines(model.Text), recognitionFields, cancellationToken);

        var descriptionContents = new List<IssueData.DescriptionContent>();

        if (!recognitionResult.Recognized)
        {
            var title = model.Text;
            // Text over 250 characters is kept whole as a text description and the title is
            // normalized. For example, a 300-character input puts all 300 characters into
            // DescriptionContents. Shorter text becomes the title unchanged, with an empty
            // description list.
            if (title.Length > 250)
            {
                descriptionContents.Add(new IssueData.TextDescriptionContent
                {
                    Text = model.Text
                });
                title = Title.Normalize(title);
            }

            return Ok(new RecognizedIssueParameters
            {
                Id = issueId,
                Title = title,
                DescriptionContents = descriptionContents
            });
        }

        var recognizedIssueParameters = recognitionResult.Parameters;

        if (recognizedIssueParameters.Description != null)
        {
            descriptionContents.Add(new IssueData.TextDescriptionContent
            {
                Text = recognizedIssueParameters.Description
            });
        }

        AssigneeModel? assigneeModel = null;

        // The read model supplies the display name. AssigneeModel takes the collaborator's UserId,
        // while AssigneeUserId in the response comes straight from recognition.
        if (recognizedIssueParameters.Assignee != null)
        {
            var collaborator = await _readModel.Query(new CollaboratorByUserIdQuery(recognizedIssueParameters.Assignee.UserId));
            assigneeModel = new AssigneeModel
            {
                UserId = collaborator.UserId,
                DisplayName = collaborator.DisplayName
            };
        }

        string? targetListName = null;

        // The target list is computed only when the request sends no RecognitionFields or asks for
        // TargetList; otherwise it stays null in the response.
        if (model.RecognitionFields is null or {TargetList: true})
        {
            var mode = await _readModel.Query(new IssuesManagementModeQuery(UserId));

            // CurrentManagementMode is a string that must name a ManagementMode member, or
            // Enum.Parse throws.
            var recognizedIssue = new RecognizedIssue(UserId, Enum.Parse<ManagementMode>(mode.CurrentManagementMode), recognizedIssueParameters);

            // A recognized due date is turned into a lifecycle stage from the current UTC time and
            // the user's local-time handling; with no due date the stage is null.
            var lifecycleStage = recognizedIssueParameters.DueDate != null
                ? IssueLifecycle.CalculateDueDateBasedStage(recognizedIssueParameters.DueDate.Value, ApplicationTime.UtcNow, _userTimeService)
                : (IssueLifecycleStage?)null;
        
            var listsNames = IssuesListsFilters.GetListsNames(recognizedIssue, UserId, lifecycleStage, null);
            
            // Only the first list name is reported.
            targetListName = listsNames.ListNames.First();
        }
            
        return Ok(new RecognizedIssueParameters
        {
            Id = issueId,
            Title = recognizedIssueParameters.Title,
            DescriptionContents = descriptionContents,
            AssigneeUserId = recognizedIssueParameters.Assignee?.UserId,
            Assignee = assigneeModel,
            DueDate = recognizedIssueParameters.DueDate?.ToDateTime(),
            Reminder = recognizedIssueParameters.Reminder,
            TargetList = targetListName
        });
    }

    /// <summary>
    /// Presents the recognized parameters as an issue that does not exist yet, so the list filters
    /// can classify it. It is open, undelayed, not deleted, without cycle or lock, and requested by
    /// the current user. It is assigned to the recognized assignee, or else to the current user.
    /// </summary>
    private class RecognizedIssue : IProvideIssueListData, IProvideIssueAssignee, IProvideIssueState, IProvideIssueDelay, IProvideIssueDeleteInfo, IProvideCycleInfo, IProvideIssueRequester, IProvideIssueAssigneeInvitation, IProvideManagementMode, IProvideIssueLockInfo
    {
        public RecognizedIssue(Id<User> currentUserId, ManagementMode managementMode, IssueParameters recognizedParameters)
        {
            _currentUserId = currentUserId;
            _managementMode = managementMode;
            _recognizedParameters = recognizedParameters;
        }

        public Id<User> AssigneeId => _recognizedParameters.Assignee?.UserId ?? _currentUserId;
        public IssueState State => IssueState.Open;
        public Delay? Delay => null;
        public bool IsDeleted => false;
        public Id<Cycle>? CycleId => null;
        public Id<User> RequesterId => _currentUserId;
        /// <summary>
        /// The only settable member; nothing in this class or in Recognize sets it, so it stays
        /// null.
        /// </summary>
        public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; set; }
        public ManagementMode ManagementMode => _managementMode;
        public bool IsLocked => false;
        public ProjectIssueLock? ProjectLock => null;

        private readonly Id<User> _currentUserId;
        private readonly ManagementMode _managementMode;
        private readonly IssueParameters _recognizedParameters;
    }
}
