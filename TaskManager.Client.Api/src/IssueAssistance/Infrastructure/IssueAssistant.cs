/*
 * Serves one user on one issue. ReplyToUserText and InitializeConversation both call
 * GetIssueParameters, which gathers issue details from the read model. They hand those details to
 * an answer provider that was resolved from the Autofac scope for the requested language. The
 * resulting read-model messages are then converted through Map and recorded in a single
 * RecordConversationMessages command. GetConversationHistory only reads: it derives the
 * conversation id from the user and issue and queries the stored messages. When the issue query
 * returns nothing, the public methods return null and send no command.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.Extensions.Enum;
using TaskManager.Domain.Users;
using IReadModel = TaskManager.Common.ReadModel.IReadModel;
using Common_ReadModel = TaskManager.ReadModel.Common;
using ReadModel_IssueAssistance = TaskManager.ReadModel.IssueAssistance;
using Application_IssueAssistance = TaskManager.Application.IssueAssistance;
using Domain_IssueAssistance = TaskManager.Domain.IssueAssistance;
using Domain_Issues = TaskManager.Domain.Issues;
using Domain_Projects = TaskManager.Domain.Projects;
using Queries_IssueAssistance = TaskManager.ReadModel.IssueAssistance.Queries;
using ReadModel_Collaborators = TaskManager.ReadModel.Collaborators;
using ReadModel_Issues = TaskManager.ReadModel.Issues;
using Queries_Issues = TaskManager.ReadModel.Issues.Queries;
using Queries_Projects = TaskManager.ReadModel.Projects;
using ReadModel_Projects_Models = TaskManager.ReadModel.Projects.Models;
using Queries_Workgroups = TaskManager.ReadModel.Workgroups;
using ReadModel_Workgroups_Dto = TaskManager.ReadModel.Workgroups.Dto;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

using Common = TaskManager.Common;

public partial class IssueAssistant : IAssistWithIssue
{
    /// <summary>
    /// Both ids are fixed for the assistant's lifetime, and the constructor guarantees neither is
    /// Unknown.
    /// </summary>
    private readonly Id<Domain_Issues.Issue> _issueId;
    private readonly Id<User> _userId;
    private readonly TaskManager.EventSourcing.Commands.IDispatchCommand _userCommands;
    private readonly IDispatchAssistantCommands _assistantCommands;
    private readonly Domain_IssueAssistance.IGenerateIssueAssistantConversationId _assistantConversationIds;
    private readonly Domain_Projects.IGenerateProjectId _projectsIds;
    private readonly IProvideIssueAssistantAnswer _assistantAnswerProvider;
    private readonly IReadModel _readModel;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public IssueAssistant(Id<User> userId, Id<Domain_Issues.Issue> issueId, string language,
        TaskManager.EventSourcing.Commands.IDispatchCommand userCommands, IDispatchAssistantCommands assistantCommands,
        Domain_IssueAssistance.IGenerateIssueAssistantConversationId assistantConversationIds, IReadModel readModel, Domain_Projects.IGenerateProjectId projectsIds,
        Autofac.ILifetimeScope scope, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        // Unknown ids are rejected up front, so every later query and command can use both ids
        // without checking them again.
        if (issueId == Id<Domain_Issues.Issue>.Unknown)
        {
            throw new ArgumentException("IssueId cannot be null", nameof(issueId));
        }

        if (userId == Id<User>.Unknown)
        {
            throw new ArgumentException("UserId cannot be null", nameof(userId));
        }
        
        _userId = userId;
        _issueId = issueId;
        _userCommands = userCommands;
        _assistantCommands = assistantCommands;
        _assistantConversationIds = assistantConversationIds;
        _readModel = readModel;
        _projectsIds = projectsIds;
        // Each assistant gets its own answer provider, resolved with the language passed as a
        // named constructor parameter.
        _assistantAnswerProvider = scope.Resolve<IProvideIssueAssistantAnswer>(new Autofac.NamedParameter("language", language));
        _logger = loggerFactory.CreateLogger("IssueAssistant");
    }

    /// <summary>
    /// The user's message and the assistant's reply are recorded together in one command, only
    /// after the reply has been produced. Returns null when the issue cannot be read for this user;
    /// nothing is recorded in that case.
    /// </summary>
    public async Task<AssistantResponse?> ReplyToUserText(string text)
    {
        // The time is captured before the reply is awaited, so the user's message keeps the moment
        // it was received rather than the moment the answer arrived.
        var userMessageTime = ApplicationTime.UtcNow;
        var message = ReadModel_IssueAssistance.Message.UserText(text, userMessageTime);
        // This is null only when GetIssueParameters could not read the issue for this user.
        var assistantMessage = await GetAssistantMessage(message);

        if (assistantMessage == null)
        {
            return null;
        }
        
        //Add message to the command sequence
        await _userCommands.SendAsync(new Application_IssueAssistance.RecordConversationMessages
        {
            IssueId = _issueId,
            UserId = _userId,
            Messages = new[] { Map(message), Map(assistantMessage) }
        });
        
        return new AssistantResponse
        {
            Message = assistantMessage
        };
    }

    /// <summary>
    /// Without the issue details there is nothing to give the provider, so a failed issue read ends
    /// here as null.
    /// </summary>
    private async Task<ReadModel_IssueAssistance.Message?> GetAssistantMessage(ReadModel_IssueAssistance.Message message)
    {
        var issueParameters = await GetIssueParameters();

        if (issueParameters == null)
        {
            return null;
        }

        // The provider receives the full set of issue details together with the user's message.
        var assistantMessage = await _assistantAnswerProvider.GetAssistantResponseMessage(issueParameters, message);
        return assistantMessage;
    }

    /// <summary>
    /// Unlike a reply, initialization records only the assistant's opening message, because no user
    /// message exists yet.
    /// </summary>
    public async Task<IReadOnlyCollection<ReadModel_IssueAssistance.Message>?> InitializeConversation()
    {
        // This logs at Trace level, before any read-model access.
        IssueAssistant.Log.InitializingConversation(_logger, _issueId);
        
        var issueParameters = await GetIssueParameters();
        
        if (issueParameters == null)
        {
            return null;
        }

        // The opening message is recorded first and then returned as a one-element collection.
        var message = await _assistantAnswerProvider.Initialize(issueParameters);

        await _userCommands.SendAsync(new Application_IssueAssistance.RecordConversationMessages
        {
            Messages = new[] { Map(message) },
            IssueId = _issueId,
            UserId = _userId
        });
        
        return [message];
    }

    public async Task<IReadOnlyCollection<ReadModel_IssueAssistance.Message>?> GetConversationHistory()
    {
        // The conversation id is computed from the user and issue ids rather than being stored on
        // the assistant.
        var assistantConversationId = _assistantConversationIds.Generate(_userId, _issueId);
        var messages = await _readModel.Query<IReadOnlyCollection<ReadModel_IssueAssistance.Message>>(
            new Queries_IssueAssistance.ConversationMessagesQuery(assistantConversationId))!;
        var asList = messages.ToList();
        // An empty result is returned as null, not as an empty collection.
        return asList.Any() ? asList : null;
    }
    
    private async Task<IssueParameters?> GetIssueParameters()
    {
        // The issue query is scoped to the user. A null result covers both a missing issue and one
        // this user cannot read, and it is logged at Debug level.
        var issue = await _readModel.Query<ReadModel_Issues.Contract.IssueDataWithListsAssignations>(
            new Queries_Issues.IssueDataQuery(_userId, _issueId));
        
        if (issue == null)
        {
            IssueAssistant.Log.IssueNotFound(_logger, _issueId, _userId);
            return null;
        }
        
        var descriptionContentTypes = new[]
        {
            ReadModel_Issues.Contract.IssueData.DescriptionContentType.Text,
            ReadModel_Issues.Contract.IssueData.DescriptionContentType.Transcription
        };
        // FirstOrDefault takes the earliest matching entry in list order. For example, if the
        // contents are a Transcription followed by a Text, the transcription's text becomes the
        // description. When no entry matches, the description stays null.
        var descriptionContent = issue.Data.DescriptionContents.FirstOrDefault(x => x.Type.In(descriptionContentTypes));
        string? description = null;

        // Only the runtime class decides the text source, so a matching entry of neither class
        // leaves the description null.
        if (descriptionContent is ReadModel_Issues.Contract.IssueData.TextDescriptionContent
            textDescriptionContent)
        {
            description = textDescriptionContent.Text;
        }

        if (descriptionContent is ReadModel_Issues.Contract.IssueData.TranscriptionDescriptionContent
            transcriptionDescriptionContent)
        {
            description = transcriptionDescriptionContent.Text;
        }
        
        Common_ReadModel.CollaboratorData? requesterCollaborator = null;
        
        // The requester is looked up only when it is someone other than the current user; when the
        // user is the requester, RequesterName stays null.
        if (issue.Data.RequesterUserId != _userId)
        {
            requesterCollaborator = await _readModel.Query<Common_ReadModel.CollaboratorData>(
                new ReadModel_Collaborators.CollaboratorByUserIdQuery(issue.Data.RequesterUserId!));
        }

        ReadModel_Workgroups_Dto.WorkgroupDetailsItem? workgroup = null;
            
        // The workgroup and project queries run only when the issue references them, which avoids
        // querying with a null id.
        if (issue.Data.WorkgroupId != null)
        {
            workgroup = await _readModel.Query<ReadModel_Workgroups_Dto.WorkgroupDetailsItem>(
                new Queries_Workgroups.WorkgroupDetailsQuery(issue.Data.WorkgroupId));
        }
        
        var project = issue.Data.ProjectId != null
            ? await _readModel.Query<ReadModel_Projects_Models.ProjectDetails>(
                new Queries_Projects.ProjectDetailsQuery(_userId, issue.Data.ProjectId))
            : null;

        // The issue's own node in the project tree supplies its parent. The single node with no
        // parent is the project root. SingleOrDefault throws if more than one node matches either
        // condition.
        var parentIssueId = project?.Tree.SingleOrDefault(x => x.IssueId == _issueId)?.ParentIssueId;
        var projectData = project?.Tree.SingleOrDefault(x => x.ParentIssueId == null)?.IssueData;
        
        // A parent title is given only when the parent is not the project root. For example, in a
        // tree with root P, child A and grandchild B, working on B gives parent A and
        // ParentIssueTitle "A". Working on A gives parent P, which equals projectData.Id, so
        // ParentIssueTitle is null.
        return new IssueParameters
        {
            Id = (string)_issueId,
            Title = issue.Data.Title, Description = description, DueDate = issue.Data.DueDate,
            RequesterName = requesterCollaborator?.DisplayName,
            ProjectName = projectData?.Title,
            ParentIssueTitle = parentIssueId != null && parentIssueId != projectData?.Id
                ? project?.Tree.SingleOrDefault(x => x.IssueId == parentIssueId)?.IssueData.Title
                : null,
            WorkgroupName = workgroup?.Name
        };
    }

    /// <summary>
    /// Read-model messages are converted to domain messages for recording. Because Map runs while
    /// the command is being built, an unsupported message type throws before anything is sent.
    /// </summary>
    private Domain_IssueAssistance.ConversationMessage Map(ReadModel_IssueAssistance.Message message)
    {
        switch (message.Type)
        {
            case ReadModel_IssueAssistance.MessageType.UserText:
                return Domain_IssueAssistance.ConversationMessage.UserText(message.Text, message.Time);
            case ReadModel_IssueAssistance.MessageType.ResponseProposal:
                // The "as" cast yields null when the stored value is not a ResponseOption array,
                // and that null then flows through as null options.
                var options =
                    message.Data["options"] as ReadModel_IssueAssistance.ResponseOption[];

                // Select is lazy, so the options are copied only when ToArray runs on the line
                // below.
                var responseOptions = options?.Select(x =>
                    new Domain_IssueAssistance.ResponseOption
                    {
                        Response = x.Response,
                        InputRequired = x.InputRequired,
                        InputLabel = x.InputLabel
                    });
                
                return Domain_IssueAssistance.ConversationMessage.ResponseProposal(message.Text,
                    responseOptions?.ToArray(),message.Time);
            default:
                throw new InvalidOperationException("Unknown message type");
        }
    }
    
    private partial class Log
    {
        /// <summary>
        /// The logging methods are source-generated from these attributes, using event ids 0 and 1.
        /// </summary>
        [Microsoft.Extensions.Logging.LoggerMessage(
            0, Microsoft.Extensions.Logging.LogLevel.Trace,
            "Initializing conversation for issue {issueId}. Getting issue details to initialize",
            EventName = "InitializingConversation")]
        public static partial void InitializingConversation(Microsoft.Extensions.Logging.ILogger logger,
            Common.Id<Domain_Issues.Issue> issueId);

        [Microsoft.Extensions.Logging.LoggerMessage(
            1, Microsoft.Extensions.Logging.LogLevel.Debug,
            "Issue {issueId} not found for user {userId}",
            EventName = "IssueNotFound")]
        public static partial void IssueNotFound(Microsoft.Extensions.Logging.ILogger logger,
            Common.Id<Domain_Issues.Issue> issueId,
            Common.Id<User> userId);
    }
}
