/*
 * Exposes an issue's AI assistant conversation over HTTP: creating it, reading its history, and
 * posting a user message. Each action first rejects an Unknown issue id. It then builds a fresh
 * assistant through the factory for the issue, the current user and the header language, and maps
 * a null result to an error response. Only user-text messages are served; other types end in 400.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using TaskManager.Client.Api.IssueAssistance.Infrastructure;
using TaskManager.Client.Api.IssueAssistance.Model;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance;

using Common = TaskManager.Common;

[Route("/issues/{issueId}/ai-assistance/conversations")]
public partial class IssueAiAssistantConversationController : UserSpecificController
{
    private readonly ICreateIssueAssistant _assistantsFactory;
    private readonly ILogger _logger;
    private readonly IHostEnvironment _environment;

    public IssueAiAssistantConversationController(ICreateIssueAssistant assistantsFactory, ILoggerFactory loggerFactory, IHostEnvironment environment)
    {
        _assistantsFactory = assistantsFactory;
        _environment = environment;
        _logger = loggerFactory.CreateLogger("AI.Conversation.Controller");
    }

    [HttpPost]
    public async Task<ActionResult> InitializeConversation(Common.Id<Domain.Issues.Issue> issueId,
        [FromHeader(Name = "X-Ping-Language")] string? language)
    {
        // Rejected before any assistant is built. The error is added to ModelState, but
        // BadRequest() returns a bare 400 without that error in the body.
        if (issueId == Common.Id<Domain.Issues.Issue>.Unknown)
        {
            ModelState.AddModelError(nameof(issueId), "IssueId is required");
            return BadRequest();
        }

        Log.CreatingFactory(_logger, UserId, issueId);
        // A new assistant is created for every request, and the language header, possibly null, is
        // passed through unchanged.
        IAssistWithIssue assistant = await _assistantsFactory.CreateAsync(issueId, UserId, language);
        IReadOnlyCollection<Message>? history = await assistant.InitializeConversation();

        // A null history becomes a Problem response, which defaults to status 500. Otherwise the
        // action returns 201 with the history as body and a Location pointing at the default
        // conversation.
        return history is not null
            ? Created($"/issues/{issueId}/ai-assistance/conversations/default", history)
            : Problem("Error initializing conversation");
    }

    [HttpGet("default")]
    public async Task<ActionResult> GetConversationHistory(Common.Id<Domain.Issues.Issue> issueId,
        [FromHeader(Name = "X-Ping-Language")] string? language)
    {
        if (issueId == Common.Id<Domain.Issues.Issue>.Unknown)
        {
            ModelState.AddModelError(nameof(issueId), "IssueId is required");
            return BadRequest();
        }

        Log.CreatingFactory(_logger, UserId, issueId);
        IAssistWithIssue assistant = await _assistantsFactory.CreateAsync(issueId, UserId, language);
        IReadOnlyCollection<Message>? history = await assistant.GetConversationHistory();

        // A null history becomes 404 rather than an empty list.
        return history is not null
            ? Ok(history)
            : NotFound();
    }

    [HttpPost("default/messages/user")]
    public async Task<ActionResult> AddUserMessage(Common.Id<Domain.Issues.Issue> issueId,
        [FromHeader(Name = "X-Ping-Language")] string? language,
        [Required] UserMessageRequest userMessage)
    {
        if (issueId == Common.Id<Domain.Issues.Issue>.Unknown)
        {
            ModelState.AddModelError(nameof(issueId), "IssueId is required");
            return BadRequest();
        }

        // The null-conditional access skips this check when the body is null. A user-text message
        // whose Text is null, empty or only spaces such as "  " adds an error under Text.
        if ((userMessage?.Type == MessageType.UserText) && string.IsNullOrWhiteSpace(userMessage.Text))
        {
            ModelState.AddModelError(nameof(userMessage.Text), "Text is required for user-text message");
        }

        // Returns attribute and binding errors together with the Text check above in one 400 that
        // includes ModelState.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        Log.CreatingFactory(_logger, UserId, issueId);
        IAssistWithIssue assistant = await _assistantsFactory.CreateAsync(issueId, UserId, language);
        AssistantResponse? response = null;
        // Only UserText is handled; any other type that passed validation gets 400 "Unknown
        // operation".
        switch (userMessage.Type)
        {
            case MessageType.UserText:
                // Text is non-null here because the check above rejected blank user text.
                response = await assistant.ReplyToUserText(userMessage.Text!);
                break;

            default:
                return BadRequest("Unknown operation");
        }

        // A null response means the issue could not be read for this user.
        return response is not null
            ? Ok(response.Message)
            : NotFound();
    }

    private partial class Log
    {
        /// <summary>
        /// Debug entry written before every factory call, recording the user and issue ids.
        /// </summary>
        [LoggerMessage(
            EventId = 0,
            EventName = nameof(CreatingFactory),
            Level = LogLevel.Debug,
            Message = "Creating factory with parameters userId: {UserId}, issueId: {IssueId}")]
        public static partial void CreatingFactory(ILogger logger, Common.Id<Domain.Users.User> userId, Common.Id<Domain.Issues.Issue> issueId);
    }
}
